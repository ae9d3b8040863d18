/*
 * A pooled anti-air turret that aims at the store's current bird and fires pooled projectiles.
 * Initialize applies AAGunParameters, resets the firing state, loads a projectile at the spawn
 * point and turns the turret toward -z. Each Update, while the bird is at least 50 units short of
 * the turret in z, it solves an intercept time and aims the gun. It fires only when angle, range,
 * reload, line of sight and bird state all allow. A shot launches the loaded projectile and loads
 * the next one. Despawn returns every projectile it spawned to the pool.
 */
using System;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class NerfAAGunControler : Spawnable
    {
        public GameObject ProjectilePrefab;
        public float ReloadTime = 2;
        public float ProjectileSpeed = 250f;
        public float AimMaxAngle = 15f;
        public Transform Gun;
        public Transform GunProjectileSpawn;

        public BaseFlier _Target;
        /// <summary>
        /// Holds every projectile spawned, fired ones included, so that Despawn can return them
        /// all.
        /// </summary>
        List<NerfProjectileControler> _SpawnedItems;
        float _LastFire;
        NerfProjectileControler _CurrentProjectile;
        Vector3 _LastPos;
        /// <summary>
        /// Random jitter added to ReloadTime and re-rolled after each shot; with ReloadTime 2, the
        /// gap between shots is 1.5 to 2.5 seconds.
        /// </summary>
        float _ReloadOffset;

        public bool Destroyable { get { return true; } }
        public bool Hit { get; set; }
        public bool Destroyed { get; private set; }
        public override void Initialize(ISpawnPointParameters sParameters)
        {
            base.Initialize(sParameters);
            if (_SpawnedItems == null)
                _SpawnedItems = new List<NerfProjectileControler>();
            else
                _SpawnedItems.Clear();
            if (sParameters != null)
            {
                // A non-null sParameters must be an AAGunParameters, or p is null and the next
                // line throws.
                AAGunParameters p = sParameters as AAGunParameters;
                ReloadTime = p.Reload;
                ProjectileSpeed = p.ProjectileSpeed;
                AimMaxAngle = p.AimMaxAngle;
            }

            Hit = false;
            _LastFire = 0;
            SpawnProjectile();
            // Faces a point at x=0 and 500 units lower in z, at the turret's own height.
            Vector3 tpos = transform.position;
            tpos.x = 0;
            tpos.z -= 500;
            transform.LookAt(tpos);
            _ReloadOffset = UnityEngine.Random.Range(-.5f, .5f);
        }

        public override void Despawn()
        {

            for (int i = 0; i < _SpawnedItems.Count; i++)
            {
                // Fired and unfired projectiles alike go back to MainPool.
                FlyAngryStore.Instance.MainPool.Despawn(_SpawnedItems[i].gameObject);
            }
            _SpawnedItems.Clear();
            base.Despawn();
        }

        void Update()
        {
            if (FlyAngryStore.Instance.CurrentBird != null)
                _Target = FlyAngryStore.Instance.CurrentBird;
            else
            {

                _Target = null;
            }
            if (_Target != null && _Target.transform.position.z + 50 < transform.position.z)
            {
                _LastPos = _Target.transform.position;
                // A non-positive time means no usable intercept, so the gun neither aims nor fires
                // this frame.
                float t = TimeToImpact();
                if (t <= 0)
                    return;
                // horiz keeps the bird's current x, takes y from the intercept prediction, and
                // leads z by one second of its z velocity.
                Vector3 tpos = _Target.transform.position + _Target.MovementHandler.Velocity * t;
                Vector3 horiz = _Target.transform.position + Vector3.forward * _Target.MovementHandler.Velocity.z;

                horiz.y = tpos.y;
                if (!AngleToTarget(horiz))
                    return;
                Gun.LookAt(horiz);
                // Fires only within about 632 units, since 632² ≈ 400000.
                if ((transform.position - _Target.transform.position).sqrMagnitude < 400000)
                {
                    if (Clock.ClockTime - _LastFire > ReloadTime + _ReloadOffset && HasLOS(horiz) && !FlyAngryStore.Instance.CurrentBird.IsDead)
                    {
                        _ReloadOffset = UnityEngine.Random.Range(-.5f, .5f);
                        Debug.DrawRay(Gun.transform.position, _Target.transform.position - Gun.transform.position, Color.cyan);
                        _LastFire = Clock.ClockTime;
                        // The loaded projectile is launched and a fresh one is loaded straight
                        // away.
                        _CurrentProjectile.Fire(ProjectileSpeed, _Target.transform);
                        SpawnProjectile();
                    }
                    else
                    {
                        Debug.DrawRay(Gun.transform.position, _Target.transform.position - Gun.transform.position, Color.red);
                    }
                }
            }
        }

        bool AngleToTarget(Vector3 pos)
        {
            Vector3 tVector = (pos - transform.position).normalized;
            // y is zeroed after normalizing, so only the horizontal angle is compared with
            // AimMaxAngle.
            tVector.y = 0;
            if (Vector3.Angle(transform.forward, tVector) < AimMaxAngle)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Solves |delta + vel·t| = ProjectileSpeed·t, a quadratic in t. For a still target 500
        /// units away at speed 250: a=-62500, b=0, c=250000, p=0, q=-2, so d=2, e=-2, and it
        /// returns 2 (500/250).
        /// </summary>
        float TimeToImpact()
        {

            Vector3 delta = _Target.transform.position - Gun.transform.position;
            Vector3 vel = _Target.MovementHandler.Velocity;
            float a = Vector3.Dot(vel, vel) - (ProjectileSpeed * ProjectileSpeed);
            float b = 2 * Vector3.Dot(vel, delta);
            float c = Vector3.Dot(delta, delta);

            float p = -b / (2 * a);
            float q = Mathf.Sqrt((b * b) - 4 * a * c) / (2 * a);

            float d = p - q;
            float e = p + q;

            if (d > e && e > 0)
                return e;
            return d;

        }
        bool HasLOS(Vector3 pos)
        {
            RaycastHit info;
            // A 500-unit ray on all layers; any collider it hits makes this return false.
            if (Physics.Raycast(new Ray(Gun.transform.position, pos - Gun.transform.position), out info, 500))
            {
                if (info.collider.gameObject != null)
                {
                    return false;
                }
            }
            return true;
        }

        void SpawnProjectile()
        {
            // The loaded projectile rides on the spawn point at zero local position and rotation
            // until it is fired.
            _CurrentProjectile = FlyAngryStore.Instance.MainPool.Spawn(ProjectilePrefab).GetComponent<NerfProjectileControler>();
            _CurrentProjectile.transform.SetParent(GunProjectileSpawn);
            _CurrentProjectile.transform.localPosition = Vector3.zero;
            _CurrentProjectile.transform.localRotation = Quaternion.identity;
            _SpawnedItems.Add(_CurrentProjectile);
        }
    }
}
