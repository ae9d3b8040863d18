/*
 * Animated background of striped bars and textured physics balls. Start spawns alternating yellow
 * and white bars with random heights across a fixed span. A repeating one-second ControlBalls call
 * removes at most one ball that has left the horizontal range and adds one while under the cap.
 * Pause and resume toggle each bar's isPaused flag and stop or restart the ball timer; disabling
 * also destroys every ball.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EmojiMusic.UI
{
    public class PlayerBackgroundController : MonoBehaviour
    {
        public GameObject barContainer;
        public GameObject prefab_yellow;
        public GameObject prefab_White;
        public GameObject ballsContainer;
        public GameObject prefab_Ball;
        public Texture2D[] ballTextures;
        /// <summary>
        /// 40 bars over local x -15..15 gives a spacing of 30/40 = 0.75, so bars sit at -15,
        /// -14.25, and so on up to 14.25.
        /// </summary>
        int nElements = 40;
        int posMin = -15;
        int posMax = 15;
        List<GameObject> bars = new List<GameObject>();

        float forceDelta = 0.007f;
        int maxBalls = 20;
        List<GameObject> balls = new List<GameObject>();

        public void PauseBars()
        {
            foreach (GameObject b in bars)
            {
                b.GetComponent<TestBackgroundBar>().isPaused = true;                    
            }
            CancelInvoke("ControlBalls");
        }

        public void ResumeBars()
        {
            foreach (GameObject b in bars)
            {
                b.GetComponent<TestBackgroundBar>().isPaused = false;
            }
            CancelInvoke("ControlBalls");
            InvokeRepeating("ControlBalls", 1f, 1f);
        }

        void ControlBalls()
        {
            for (int i = 0; i < balls.Count; i++)
            {
                if (balls[i].transform.position.x < -10 || balls[i].transform.position.x > 15)
                {
                    var ball = balls[i];
                    // Only one ball is removed per call; the break also avoids indexing past a
                    // list that just shrank.
                    balls.Remove(ball);
                    Destroy(ball);
                    break;
                }
            }

            if (balls.Count < maxBalls)
            {
                GenerateBall();
            }
        }

        void GenerateBall ()
        {
            GameObject ball = GameObject.Instantiate(prefab_Ball, ballsContainer.transform, false);
            ball.transform.localPosition = new Vector3(Random.Range(-15f, 13f), 7, Random.Range(0.5f, 7f));
            // Random.Range with ints here returns a whole number from -15 to 14, since the upper
            // bound is exclusive.
            ball.GetComponent<Rigidbody>().AddTorque(Random.Range(-15, 15), 0f, 0f);
            // The force is tiny: 0.007 squared is 0.000049 along a unit direction.
            ball.GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(0f, 1f), 1f, 0f).normalized * forceDelta * forceDelta);
            // Needs at least one texture; an empty array gives index 0 and throws.
            ball.GetComponent<Renderer>().material.mainTexture = ballTextures[Random.Range(0, ballTextures.Length)];
            balls.Add(ball);
        }

        private void Start()
        {
            float posDelta = (float)(posMax - posMin) / (float)nElements;
            for (int i = 0; i < nElements; i++)
            {
                bars.Add(GameObject.Instantiate((i % 2 == 0) ? prefab_yellow : prefab_White, barContainer.transform, false));
                bars[i].transform.localPosition = new Vector3(posMin + (posDelta * i), 0, 10);
                var scale = bars[i].transform.localScale;
                scale.y = Random.Range(2f, 17f);
                bars[i].transform.localScale = scale;
            }
        }

        void OnEnable()
        {
            CancelInvoke("ControlBalls");
            InvokeRepeating("ControlBalls", 1f, 1f);
        }

        void OnDisable()
        {
            CancelInvoke("ControlBalls");
            foreach (GameObject b in balls)
            {
                Destroy(b);
            }
            balls.Clear();
        }
    }
}
