/*
 * Samples a cubic Bézier curve into a table of cumulative arc lengths at construction. Points can
 * then be spaced by distance along the curve instead of by parameter. PlaceObjectsAlongCurve picks
 * a segment length between the given minimum and maximum that leaves little length over. It turns
 * each target distance into a parameter t by a binary search of the table, and stores positions
 * and scaled normals. Lengths and normals use only x and y.
 */
using UnityEngine;

namespace Utils
{
	public class Bezier
	{
        private int nSegments;
        /// <summary>
        /// arcLengths[i] is the summed chord length up to t = i / nSegments; it has nSegments + 1
        /// entries and starts at 0.
        /// </summary>
        private float[] arcLengths;

        public float TotalArcLength { get; protected set; }

        public Vector3[] ObjectPositions { get; protected set; }

        public Vector3[] Normals { get; protected set; }

		public Vector3[] MirroredNormals { get; protected set; }

		public Vector3 p0 { get; protected set; }
        public Vector3 p1 { get; protected set; }
        public Vector3 p2 { get; protected set; }
        public Vector3 p3 { get; protected set; }


        public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int nSegments)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;

            this.nSegments = nSegments;
            TotalArcLength = 0.0f;

            SampleCurve();
        }

        public Vector3 GetPoint(float t)
        {
            return GetPoint(this.p0, this.p1, this.p2, this.p3, t);
        }

        public Vector3 GetNormal(float t)
        {
            return GetNormal(this.p0, this.p1, this.p2, this.p3, t);
        }

        public void PlaceObjectsAlongCurve(
            float objectLengthMax, 
            float objectLengthMin, 
            bool centered = true
        ) 
        {
            const float SCALAR = 0.05f;
            const float THRESHOLD = 0.15f;

            float currentScalar = 1.0f;
            float objectLength = objectLengthMax;
            float remainder = TotalArcLength % objectLength;

            // Shortens the length from max toward min in 5% steps until the leftover is at most
            // 0.15. With total 10, max 3 and min 2, a length of 3 leaves 1, so 2.95 is tried next,
            // leaving 1.15. If no length passes, the loop stops when the scalar reaches zero,
            // keeping the last length tried, near min.
            while (remainder > THRESHOLD && currentScalar > 0.0f) 
            {
                objectLength = Mathf.Lerp(objectLengthMin, objectLengthMax, currentScalar);
                remainder = TotalArcLength % objectLength;
                currentScalar -= SCALAR;
            }

            // Only whole objects are placed; the leftover length is not covered.
            int objectCount = Mathf.FloorToInt(TotalArcLength / objectLength);

            var objectPositions = new System.Collections.Generic.List<Vector3>();
            var objectNormals = new System.Collections.Generic.List<Vector3>();
            this.Normals = new Vector3[objectCount];

            for (int i = 0; i < objectCount; ++i)
            {
                // Centered places each point mid-span: a length of 2 gives distances 1, 3, 5…;
                // otherwise the distances are 0, 2, 4…
                float offset = centered ? objectLength / 2.0f : 0.0f;
                float targetArcLength = objectLength * i + offset;

                float t = Bezier.GetParametricValueForTargetLength(targetArcLength, this.arcLengths);

                objectPositions.Add(this.GetPoint(t));
                objectNormals.Add(this.GetNormal(t));
            }
            
            this.ObjectPositions = objectPositions.ToArray();
            this.Normals = objectNormals.ToArray();
           
        }

        private void SampleCurve() 
        {
            // Steps are equal in t, not in length; more segments give a closer length estimate.
            float step = 1.0f / this.nSegments;
            this.arcLengths = new float[this.nSegments + 1];
            this.arcLengths[0] = 0.0f;

            Vector3 previousPoint = GetPoint(this.p0, this.p1, this.p2, this.p3, 0.0f);
            float t = 0.0f;
            float arcLength = 0.0f;

            for (int i = 1; i < this.nSegments + 1; ++i) 
            {
               t += step;
                Vector3 point = GetPoint(this.p0, this.p1, this.p2, this.p3, t);
                Vector3 delta = previousPoint - point;
                // Only x and y count; differences in z are ignored.
                arcLength += Mathf.Sqrt(delta.x * delta.x + delta.y * delta.y);
                this.arcLengths[i] = arcLength;
                previousPoint = point;
            }
            
            this.TotalArcLength = arcLength;
            
        }

        /// <summary>
        /// Clamps t to 0..1 and evaluates the Bernstein form, so t = 0 gives p0 and t = 1 gives p3.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1.0f - t;
            return
                oneMinusT * oneMinusT * oneMinusT * p0 +
                3.0f * oneMinusT * oneMinusT * t * p1 +
                3.0f * oneMinusT * t * t * p2 +
                t * t * t * p3;
        }

        /// <summary>
        /// Binary-searches the table, then makes sure mid indexes a sample at or below the target.
        /// It then interpolates linearly toward the next sample and divides by the segment count to
        /// get t.
        /// </summary>
        public static float GetParametricValueForTargetLength(float targetLength, float[] arcLengths)
        {
            int lowerBound = 0;
            int mid = 0;
            int upperBound = arcLengths.Length - 1;

            while (lowerBound < upperBound)
            {
                mid = lowerBound + ((upperBound - lowerBound) / 2 | 0);

                if (arcLengths[mid] < targetLength)
                {
                    lowerBound = mid + 1;
                }
                else
                {
                    upperBound = mid;
                }
            }

            // mid is the last probed index, not the final bound. For table [0,1,3,6] and target
            // 2.5, the probes are 1 then 2, and 3 > 2.5 steps mid back to 1. The result is t = (1
            // + 1.5 / 2) / 3 ≈ 0.583.
            if (arcLengths[mid] > targetLength) 
            {
                --mid;
            }

            float leftArcLength = arcLengths[mid];

            // An exact hit returns the sample's own parameter. This also keeps a target equal to
            // the last entry from reading past the end of the table.
            if (leftArcLength == targetLength) 
            {
                return mid / (float)(arcLengths.Length - 1);
            }

            return (mid + (targetLength - leftArcLength) 
                / 
                (arcLengths[mid + 1] - leftArcLength)) 
                / 
                (arcLengths.Length - 1);
        }

        /// <summary>
        /// The first derivative of the cubic, with t clamped; at t = 0 it equals 3(p1 − p0).
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);

            float oneMinusT = 1.0f - t;

            return
                3.0f * oneMinusT * oneMinusT * (p1 - p0) +
                6.0f * oneMinusT * t * (p2 - p1) +
                3.0f * t * t * (p3 - p2);
        }

        public static Vector3 GetNormal(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            Vector3 tangent = GetFirstDerivative(p0, p1, p2, p3, t);
            float length = Mathf.Sqrt(tangent.x * tangent.x + tangent.y * tangent.y);
            // Rotates the xy tangent 90° counter-clockwise, normalizes it and scales it to length
            // 0.2; where the xy tangent has zero length, the division gives non-finite values.
            return new Vector3(-tangent.y / length, tangent.x / length) * 0.2f;
        }        
	}
}
