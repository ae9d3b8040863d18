/*
 * Launches textured ball prefabs from two cannons while the component is enabled. Enabling starts
 * a coroutine that destroys leftover balls. While generateBalls is true, it then fires one ball
 * from the left cannon and shortly after one from the right, with random pauses between them.
 * Disabling stops the coroutine, and BallDestroy removes a ball once it falls below y = -2.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace EmojiMusic.UI
{
    public class BallController : MonoBehaviour
    {
        public GameObject ballsContainer;

        public GameObject prefab_Ball;
        public Texture2D[] ballTextures;
        public GameObject cannonLeft;
        public GameObject cannonRight;
        public float forceDelta = 2;

        private int maxBalls = 20;
        private List<GameObject> balls = new List<GameObject>();

        /// <summary>
        /// Checked on each loop pass, so clearing it stops launching after the current pair; if it
        /// is false on enable, the coroutine only clears the old balls.
        /// </summary>
        public bool generateBalls;

        private Coroutine launcherRoutine;

        IEnumerator GenerateBalls_routine()
        {
            try
            {
                for (int i = 0; i < balls.Count; i++)
                {
                    Destroy(balls[i]);
                }

                balls.Clear();
            }
            catch (System.Exception)
            {
            }

            while (generateBalls)
            {
                // Pauses of 0.1–0.5 s before the left ball and 0.05–0.15 s before the right one
                // give about 0.15–0.65 s per pair.
                yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
                GenerateBall();
                yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
                GenerateBall(false);

            }

            launcherRoutine = null;
        }

        void ControlBalls()
        {
            for (int i = 0; i < balls.Count; i++)
            {
                if (balls[i].transform.position.x < -10 || balls[i].transform.position.x > 15)
                {
                    var remove = balls[i];
                    balls.Remove(remove);
                    Destroy(remove);
                    break;
                }
            }

            if (balls.Count < maxBalls)
            {
                GenerateBall();
            }
        }

        /// <summary>
        /// With right set to true, the ball leaves the left cannon heading right; with false, it
        /// leaves the right cannon heading left.
        /// </summary>
        void GenerateBall(bool right = true)
        {
            GameObject ball = Instantiate(prefab_Ball, ballsContainer.transform, false);
            ball.transform.SetParent(ballsContainer.transform);
            if (right)
            {
                ball.transform.position = cannonLeft.transform.position;
                // The direction is normalized before scaling, so the force's size equals
                // forceDelta whatever the random x, e.g. (0.2, 0.8, 0) becomes about (0.24, 0.97,
                // 0), or about (0.49, 1.94, 0) with forceDelta 2.
                ball.GetComponent<Rigidbody>().AddForce(
                    new Vector3(Random.Range(0.1f, 0.35f), 0.8f, 0).normalized *
                    forceDelta);
            }
            else
            {
                ball.transform.position = cannonRight.transform.position;
                ball.GetComponent<Rigidbody>().AddForce(
                    new Vector3(Random.Range(-0.35f, -0.1f), 0.8f, 0).normalized *
                    forceDelta);
            }

            // The integer Random.Range excludes its upper bound, so any index from 0 to Length - 1
            // can be picked.
            ball.GetComponent<Renderer>().material.mainTexture =
                ballTextures[Random.Range(0, ballTextures.Length)];

            balls.Add(ball);
        }

        public void OnEnable()
        {
            launcherRoutine = StartCoroutine(GenerateBalls_routine());
        }

        void OnDisable()
        {
            if (launcherRoutine != null)
            {
                StopCoroutine(launcherRoutine);
                launcherRoutine = null;
            }
        }
    }

    public class BallDestroy : MonoBehaviour
    {
        void FixedUpdate()
        {
            if (this.transform.position.y < -2)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
