using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// This script automates instantiating numRunners number of lit peg arrays with consistent initial lag between them that
    /// allows them to visualize as an undulating light array.
    /// </summary>
    public class FlickeringPegLoopCreator : MonoBehaviour
    {
        public int numRunners = 4;

        private void Awake()
        {
            FlickeringPeg[] pegList = GetComponentsInChildren<FlickeringPeg>(true);
            // Spreads the runners through the loop. For example, with 16 pegs, fadeTime 0.8 and 4
            // runners, lag = 0.8 / 16 * 4 * 2 = 0.4 s.
            float lag = ((pegList[0].fadeTime / pegList.Length) * numRunners * 2f);
            int count = 0;
            foreach (FlickeringPeg peg in pegList)
            {
                // Pegs are grouped in runs of Length / numRunners, and delays repeat in each run.
                // With fewer pegs than numRunners this divides by zero, and with no pegs the
                // earlier index throws.
                int posInLoop = count % (pegList.Length / numRunners);
                peg.initialDelay = posInLoop * lag;
                // Zero delays give every peg the same period, so the offsets from initialDelay
                // stay constant.
                peg.minDelay = peg.maxDelay = 0f;
                count++;
            }
        }
    }
}
