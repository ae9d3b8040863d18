/*
 * Effect that sets each particle system's emission rate over time by interpolating between From
 * and To. With 0 and 100, an interpolation of 0.25 gives 25.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PeldaNor.Utils
{
    [ExecuteInEditMode]
    public class ParticleEmitterController : EffectController
    {

        [Serializable]
        public class ParticleObject
        {
            public ParticleSystem Particle;
            public int From = 0;
            public int To = 100;
        }

        public List<ParticleObject> Particles;

        public override void ApplyChanges(float interpolation)
        {
            foreach (var particlePair in Particles)
            {
                var emission = particlePair.Particle.emission;
                emission.rateOverTime = Mathf.Lerp(particlePair.From, particlePair.To, interpolation);
            }
        }
    }
}
