using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;

namespace Battle.PegBehaviour
{

    /// <summary>
    /// Scatters pegs inside the bounds of its own sprite using Poisson disk points, so every peg is
    /// at least spawnObjectRadius from the others, and can reshuffle them every turn.
    /// </summary>
    public class RandomPegField : NonDummyPegboardBehaviour
    {

        [Header("Configuration")]
        [Tooltip("How far apart do we want our objects to be?")]
        public float spawnObjectRadius = 0.5f;
        [Tooltip("How many tries before we give up on a spawn point?")]
        public int samplesBeforeRejection = 25;
        [Tooltip("If we're going to move our pegs then we want to ensure we don't lose places.We'll sample higher and higher until all of our pegs can be placed.")]
        public int moveObjectsRetrySampleBoost = 5;
        [Tooltip("Beware of making this too long, or else the copy will happen mid-transform.")]
        public float moveTransformTime = .2f;

        [Header("Pegs To Spawn Details")]
        public Peg[] pegPrefabs;
        /// <summary>
        /// Each entry is a running total: values 0.7 and 1.0 give the first prefab 70% of points
        /// and the second 30%. Values that never reach 1 leave some points empty.
        /// </summary>
        [Tooltip("Series of floats corresponding to the odds of spawning a particular peg." +
            "Size should equal pegPrefabs and values should ascend up to 1.0")]
        public float[] pegTypeSpawnRatio;


        [Header("Shuffle Options")]
        public bool moveEveryTurn;

        private SpriteRenderer _spriteRenderer;
        private List<Peg> _pegs;
        private Vector3 _bottomLeft;


        private List<Vector2> generatedPoints;


        private void OnEnable()
        {
            BattleController.OnTurnComplete += TurnComplete;
        }

        private void OnDisable()
        {
            BattleController.OnTurnComplete -= TurnComplete;
        }

        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            //Get rid of our regular sprite renderer
            _spriteRenderer.enabled = false;

            if (!isDummy)
            {
                CreatePegs();
            }
        }

        private void CreatePegs()
        {
            //Don't recreate if the pegs don't need to move or it's the dummy
            if (_pegs != null && _pegs.Count > 0)
            {
                return;
            }

            _pegs = new List<Peg>();
            List<Peg> nonBombPegs = new List<Peg>();
            //The spawn point we're taking the radius from is the empty's center
            _bottomLeft = transform.position - (_spriteRenderer.bounds.size * .5f);
            generatedPoints = FindSpawnPoints();

            foreach (var point in generatedPoints)
            {
                //set an odd to spawn each random object

                float spawnOdds = UnityEngine.Random.value;
                // The first cumulative ratio at or above the roll chooses the prefab.
                for (int i = 0; i < pegPrefabs.Length; i++)
                {
                    //If we rolled within the given random size, spawn an object and break out
                    if (spawnOdds <= pegTypeSpawnRatio[i])
                    {
                        // Pegs are parented beside the field, not under it.
                        var newPeg = Instantiate(pegPrefabs[i], transform.parent);
                        newPeg.transform.position = _bottomLeft + (Vector3)point;
                        _pegs.Add(newPeg);
                        //We'll let Bomb instance add itself
                        if (newPeg.GetComponent<Bomb>() == null)
                        {
                            nonBombPegs.Add(newPeg);
                        }
                        break;
                    }
                }
            }

            //Don't try to run this in editor mode
            if (Application.IsPlaying(gameObject))
            {
                var controller = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
                if (controller != null)
                {
                    controller.AddPegs(nonBombPegs);
                }
            }
        }

        private void TurnComplete()
        {
            //If we're meant to move each turn,
            if (moveEveryTurn && !isDummy)
            {
                List<Vector2> generatedPoints = FindSpawnPoints();

                // Every peg needs a fresh point. Each retry raises samplesBeforeRejection for
                // good, so later shuffles keep the higher count.
                while (generatedPoints.Count < _pegs.Count)
                {
                    samplesBeforeRejection += moveObjectsRetrySampleBoost;
                    Debug.Log("Retry Shuffle on RandomPegField. Current Samples: " + samplesBeforeRejection);
                    generatedPoints = FindSpawnPoints();
                }

                for (int i = 0; i < _pegs.Count; i++)
                {
                    var peg = _pegs[i];
                    var spawnPoint = generatedPoints[i];
                    // Each peg shrinks to zero, then moves and grows back; peg and spawnPoint are
                    // copied so each callback keeps its own values.
                    _pegs[i].transform.DOScale(Vector3.zero, moveTransformTime)
                        .onComplete += () => MovePegAndScale(peg, spawnPoint);
                }

                StartCoroutine(RequestPredictionUpdate());
            }
        }

        IEnumerator RequestPredictionUpdate()
        {
            // Waits for both tweens (shrink then grow) plus a small margin, so the prediction sees
            // the final layout.
            yield return new WaitForSeconds((moveTransformTime * 2f) + 0.02f);

            //Update the prediction, we're assuming changes are made
            PredictionManager.RequestSimulationPegboardUpdate?.Invoke();
        }

        private void MovePegAndScale(Peg peg, Vector3 pos)
        {
            peg.transform.position = _bottomLeft + pos;

            peg.transform.DOScale(Vector3.one, moveTransformTime);
        }

        /// <summary>
        /// Poisson disk sampling (Bridson's algorithm).
        /// 
        /// This function creates a List of points where each point is sufficiently far away from other points generated. This is used
        /// to evenly space objects out and avoid overlapping into one another.
        /// </summary>
        private List<Vector2> FindSpawnPoints()
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
                if (_spriteRenderer == null)
                {
                    return new List<Vector2>();
                }
            }

            //First, the magic of AABB. Soooooo, Axis Aligned, all this stuff is working with the X and Y axes, really nice.

            //instead of working with the center or area of the collider, we're doing the bounds, or how large it is on the screen.
            Vector2 sampleRegionSize = _spriteRenderer.bounds.size;

            // With cell side r/√2, a cell's diagonal equals r, so each cell can hold at most one
            // point. For r = 0.5 the cell is about 0.354.
            float cellSize = spawnObjectRadius / Mathf.Sqrt(2);

            //The 2D array of our object positions
            int[,] grid = new int[Mathf.CeilToInt(sampleRegionSize.x / cellSize),
                         Mathf.CeilToInt(sampleRegionSize.y / cellSize)];

            //List that holds our generated points
            List<Vector2> points = new List<Vector2>();

            //Spawning a list of points we sample UPON, and seek better/different spaces to find points to spawn
            //This method touches on d-dimensional or area here: https://en.wikipedia.org/wiki/Poisson_distribution#Application_in_stochastic_geometry
            List<Vector2> spawnPoints = new List<Vector2>();
            //Start off in the middle
            spawnPoints.Add(sampleRegionSize / 2);

            //Check every spawn point
            while (spawnPoints.Count > 0)
            {
                //Pick a random spawn point to check
                int spawnIndex = UnityEngine.Random.Range(0, spawnPoints.Count);
                // Picking any active point at random, not the newest, makes the points spread out
                // evenly.
                Vector2 spawnCenter = spawnPoints[spawnIndex];
                bool isValidSpawn = false;

                //check around our spawn point 'samples_before_rejection' times 
                for (int i = 0; i < samplesBeforeRejection; i++)
                {
                    //Random angle to perform our spawn check
                    float angle = UnityEngine.Random.value * Mathf.PI * 2;

                    //calculate a Unit vector on the circle arc
                    Vector2 angleVector = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));

                    //Generate a candidate point for spawning of object we're considering giving it a radius of two times spawnObjectRadius
                    // because of the way this algorithm works. Remember if it's a spawn point then giving a smaller value would not make a space available.
                    Vector2 candidatePoint = spawnCenter + angleVector * UnityEngine.Random.Range(spawnObjectRadius, 2 * spawnObjectRadius);
                    //check if valid spawn
                    if (IsValid(candidatePoint, sampleRegionSize, cellSize, points, grid))
                    {
                        //add our candidate as a spawn point
                        points.Add(candidatePoint);
                        //Because we found a valid position, we add it to the back of the spawn points (to search for adjacent spawnable points)
                        //as well as mark it as a spot we've searched and decided to be spawnable.
                        spawnPoints.Add(candidatePoint);

                        // inform that we found a valid sample
                        //record 1 as being spawnable.
                        //Note that this value starts at 1 instead of 0, because we need a way to show, we haven't checked this spawn yet. 
                        //We're creating a list of every single spawn point
                        grid[(int)(candidatePoint.x / cellSize), (int)(candidatePoint.y / cellSize)] = points.Count;
                        isValidSpawn = true;
                        break;
                    }
                }

                //If we tried everything at our selected spawn point, and didn't create a new spawn, we mark the point as did not spawn.
                //This prevents it from being picked again.
                if (!isValidSpawn)
                {
                    //we never found a valid spawn here, remove from spawn list
                    spawnPoints.RemoveAt(spawnIndex);
                }
            }

            return points;
        }

        private bool IsValid(Vector2 candidatePoint,
                     Vector2 sampleRegionSize,
                     float cellSize,
                     List<Vector2> points,
                     int[,] grid)
        {
            //If we're not spawning this at a margin of out pre-determined size, then it's fine to check
            if (candidatePoint.x >= 0 && candidatePoint.x < sampleRegionSize.x &&
                candidatePoint.y >= 0 && candidatePoint.y < sampleRegionSize.y)
            {

                //first we need a point's x and y index. We do that by dividing our point by the cell size
                //we also cast to an int, and we get the top left X and Y values
                int cellX = (int)(candidatePoint.x / cellSize);
                int cellY = (int)(candidatePoint.y / cellSize);

                //We also get the maximum, minimum X and Y values.
                //Notice the min / max 'ends' so we don't check for things out of our grid array like -1, 
                //of + 1 of our bounds length
                //That's our invalid region.
                int minX = Mathf.Max(0, cellX - 2);
                // Checks the 2 cells on each side of the candidate, so cellX-2 through cellX+2
                // with an exclusive max; clamping keeps indices inside the grid.
                int maxX = Mathf.Min(cellX + 3, grid.GetLength(0));
                int minY = Mathf.Max(0, cellY - 2);
                int maxY = Mathf.Min(cellY + 3, grid.GetLength(1));

                //We haven't checked this point yet, so our current point index is -1
                //Notice the one a bit above indicated us storing i+1.
                //Why bother with this?
                //Because we can't tell the difference of whether i is ZERO - no spawn, or i == 0, 
                //the first issue we base off of.
                //we offset by 1 because default value of 0 already means something different.
                //that's our current spawn index then -1.
                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {

                        //Remember that we are saving 1 instead of 0 in our grid.
                        int pointIndex = grid[x, y] - 1;

                        //If we did check that spot - if we got past our default value, i.e., it's not -1
                        if (pointIndex != -1)
                        {
                            //Check that the squared distance between our candidate point and the existing point is less than
                            //the distance of our spawn object radius SQUARED.
                            float sqrDist = (candidatePoint - points[pointIndex]).sqrMagnitude;
                            // Comparing squared lengths avoids a square root.
                            if (sqrDist < spawnObjectRadius * spawnObjectRadius)
                            {
                                //we have spawned a point here, and the candidatePoint is not far enough away to spawn a new point
                                return false;
                            }
                        }
                    }
                }
                return true;
            }

            // Any candidate outside the region is rejected.
            return false;
        }

        public void ResetAllPegs(bool resetBombs = false)
        {
            // Re-enables every disabled peg in the field; resetBombs is not used here.
            foreach (var peg in _pegs)
            {
                //If we should set it to not disabled, and it's disabled
                if (peg.IsDisabled())
                {
                    peg.Reset(false);
                }
            }
        }

        public bool ContainsPeg(Peg peg)
        {
            return _pegs.Contains(peg);
        }

        public void ConvertRandomPegToReset()
        {

            //Get a random spawn point
            var pegIndex = UnityEngine.Random.Range(0, _pegs.Count);
            //Iterate over all our spawn points until we find something to convert
            for (int i = _pegs.Count; i > 0; i--)
            {
                var pegToConvert = _pegs[pegIndex];

                //If it's NOT disabled, and can be made to a reset(and it's not already a reset)
                if (!pegToConvert.IsDisabled() && pegToConvert.SupportsPegType(Peg.PegType.RESET) &&
                    pegToConvert.pegType != Peg.PegType.RESET)
                {
                    //convert and return!
                    pegToConvert.ConvertPegToType(Peg.PegType.RESET);
                    return;
                }
                else
                {
                    pegIndex++;
                    if (pegIndex >= _pegs.Count)
                    {
                        pegIndex = 0;
                    }
                }
            }

            // This is reached only when no enabled peg can become a RESET and is not one already.
            Debug.LogWarning("RandomPegField->ConvertRandomPegToReset couldn't find a valid peg to convert!");
        }

        public Vector2 GetRandomPegPosition()
        {


            //Get a random spawn point
            var pegIndex = UnityEngine.Random.Range(0, _pegs.Count);
            //Iterate over all our spawn points until we find an enabled peg
            for (int i = _pegs.Count; i > 0; i--)
            {
                var candidatePeg = _pegs[pegIndex];

                //If it's NOT disabled
                if (!candidatePeg.IsDisabled())
                {
                    //get the position, and return it!
                    return candidatePeg.transform.position;
                }
                else
                {
                    pegIndex++;
                    if (pegIndex >= _pegs.Count)
                    {
                        pegIndex = 0;
                    }
                }
            }
            // Vector2.zero means every peg is disabled.
            return Vector2.zero;
        }

    }
}
