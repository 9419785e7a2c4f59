using UnityEngine;

/// <summary>
/// Trajectory simulation handles Line Renderer Points and adjusts according to the prediction of path
///  when a collider "ObstaclesLayer" object is hit. Simlar to SightLine, except the FireBall has to be moved along a velocity instead of trasnlating via its indigenous Rigidbody 
/// </summary>
public class TrajectorySimulation : MonoBehaviour
{
    /// <summary>
    /// The layer that this trajectory simulation should hit. 
    /// NOTE: YOU WILL NEED TO ASSOCIATE A SERIES OF COLLIDES (LILYPADS ETC) ON THIS LAYER NUMBER.
    ///  This is because the layemask is just an asset that determines layer on which the cast will search for collision
    /// </summary>
    public LayerMask ObstaclesLayer;
    public LineRenderer sightLine;
    public GameObject playerFire;
    // determine the amount of segments for forward predictiona and the distance in between them (their Z components seperations)
    public int segmentCount = 20;
    public float segmentScale = 1f;
    // physics values to match the values assigned to the fireball
    [HideInInspector] public float mass = 1.0f;
    [HideInInspector] public float fireForce = 600f;
    [HideInInspector] public float gravityMod = 1.2f;
    [HideInInspector] public float radius = 0.25f;
    [HideInInspector] public float bounciness = 1f;


    private Collider2D _hitObject;
    public Collider2D hitObject { get { return _hitObject; } }
    // define values for old velocity and updated velocity according to value for mass and applied force (fireForce)
    Vector3[] perp1;
    Vector3[] perp2;
    Vector3[] segmentStarts;

    void OnEnable()
    {
        //Make the line not "on" but make it able to be seen so we know where it is
        if(sightLine != null)
        {
            sightLine.enabled = true;
        }

        // Arrays are sized when enabled, so a changed segmentCount takes effect only after
        // re-enabling.
        perp1 = new Vector3[segmentCount];
        perp2 = new Vector3[segmentCount];
        segmentStarts = new Vector3[segmentCount];
        // The line is drawn at 60% of the ball's diameter, e.g. radius 0.25 gives a width of 0.3.
        sightLine.startWidth = radius * 2 * .6f;
        sightLine.endWidth = radius * 2 * .6f;
    }


    private void FixedUpdate()
    {
    }
    /// <summary>
    /// resimulate the path of the Fireball soley for lined based range identificiation
    /// </summary>
    
    private void simulatePath()
    {
        Vector3[] hitLocations = new Vector3[segmentCount];
        // will rotate the iterations to search for hit object in all vicinity
        // the point in which the the array for which the path is predicted
        // and set first hit location as place where FireBall currently is
        hitLocations[0] = playerFire.transform.position;
        // implement the velocity as a function of the mass, and the force aw well as time
        Vector3 velocity = playerFire.transform.right * (fireForce * Time.deltaTime) / mass;
        // implement the velcoity for the first time and readjust the velocity according to new values
        _hitObject = null;
        // must be less than region size (number indices needed)
        //can potentially shrink segmentstep such that not one for loop run through, then velocity must be updated by addition and not just reset
        for (int i = 1; i < segmentCount; i++)
        {
            // calculates the scale of Trajectorie Simulation (segment differnce) by how fast the ball moves in the direction it is going
            // which is found in velocity magnitudine
            float d = velocity.sqrMagnitude != 0 ? segmentScale / velocity.magnitude : 0f;
            // increments the change velocity due to gravity using the gravity multiplitude to
            // each interval that is divided by object speed
            velocity += Physics.gravity * (gravityMod * d);
            // Update the hitLocation and projectile fields, keeping track 
            // of its acceleration and speed in those directions
            Vector3 prev = hitLocations[i - 1];
            //defines what the final position should be
            //getting the Vector2 difference from where it is and where it was supposed to be last and add it to the vector 3 we were last ataa
            Vector3 nextPos = prev + velocity.normalized - prev;
            //this should pretty much allways be a constant but is cool to allow scaleablility
            Vector3 perpendicularA = Vector3.Cross(nextPos, Vector3.forward).normalized * radius + prev;
            Vector3 perpendicularB = Vector3.Cross(nextPos, Vector3.forward * -1).normalized * radius + prev;
            perp1[i] = perpendicularA;
            perp2[i] = perpendicularB;
            segmentStarts[i] = prev;
            // Casting from both edges and the centre catches obstacles a single centre ray would
            // miss by up to the ball's radius.
            Vector3[] perpAndCenter = { perpendicularB, perpendicularA, prev };
            RaycastHit2D hit = DoRaycast(perpAndCenter, velocity);
            // if something was hit, update the field
            if (hit.collider != null)
            {
                _hitObject = hit.collider;

                // The hit point is placed along the travel direction at the ray's hit distance.
                hitLocations[i] = (hitLocations[i - 1] + (velocity.normalized * hit.distance));
                velocity -= Physics.gravity * (segmentScale - hit.distance) / velocity.magnitude;

                Vector3 sameVectorOnceHit = hitLocations[i];
                // Remaining points repeat the hit point so the line stops there while
                // positionCount stays at segmentCount.
                for (; i < segmentCount; i++)
                {
                    hitLocations[i] = sameVectorOnceHit;
                }
                break;
            }
            else
            {
                hitLocations[i] = hitLocations[i - 1] + velocity * d;
            }
        }

        Color startCol = Color.red;
        Color endCol = startCol;

        startCol.a = 1;
        // The line fades from opaque red at the ball to transparent at its far end.
        endCol.a = 0;

        sightLine.startColor = startCol;
        sightLine.endColor = endCol;
        sightLine.positionCount = segmentCount;
        for (int i = 0; i < segmentCount; i++)
        {
            sightLine.SetPosition(i, hitLocations[i]);
        }
    }
    /// <summary>
    /// Function to predict the value the velocity will have if it collided with the wall, bouncing off it
    /// </summary>
    private Vector3 GetBounce(Vector3 velocity, Vector3 hitNormal, float bounciness)
    {
        Vector3 vp = Vector3.Project(velocity, hitNormal);
        return (velocity - vp) - (vp * bounciness);
    }
    /// <summary>
    /// the function used in prediciton of path that will return a proposed raycast for collision that is on the ObstaclesLayer mask
    /// </summary>
    /// <param name="listOfOrigins">The possible origins of the RayCast (The center of FireBall and its desired edges)</param>
    RaycastHit2D DoRaycast(Vector3[] listOfOrigins, Vector3 segVelocity)
    {
        RaycastHit2D hit = new RaycastHit2D();
        // Origins are tried in order and the first hit wins, even if a later origin would hit
        // nearer.
        foreach (Vector2 src in listOfOrigins)
        {
            // raycast  from the source (center of object) to enxt possible object hit in the direction
            // of travel of the (fireball) 
            hit = Physics2D.Raycast(src, segVelocity, segmentScale, ObstaclesLayer);
            // find the positions of raycast in which something is hit and collider exists
            if (hit.collider != null)
            {
                // if so, raycast is good 
                return hit;
            }
        }
        return hit;
    }
    public void OnDrawGizmos()
    {
    }
    private void OnDisable()
    {
        sightLine.enabled = false;
    }
}
