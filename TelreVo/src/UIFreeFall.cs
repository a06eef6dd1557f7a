using UnityEngine;

/// <summary>
/// Moves the object along a falling arc each frame and turns it to face its velocity.
/// </summary>
public class UIFreeFall : MonoBehaviour {

    public float time { get; set; }						/* duration that the object has been in the air */
    public float gravity = 2000f;						/* gravity */
    private Vector3 launchV = Vector3.zero;				/* starting velocity of object */
    private Vector3 currentV = Vector3.zero;			/* current velocity of object */

    /* set the launch velocity of the object
     * resets time and velocity as well
     * set this to the (currentV) of the other object if you want to hand off the projectile for checking currentV, time, etc
     */
    public void SetLaunchVelocity(Vector3 v) {
        launchV = v;
        currentV = v;
        time = 0;
    }

    void Update () {
        Vector3 pos = this.transform.position;						/* get current position */

        // Only y velocity changes; gravity is applied before moving, a semi-implicit Euler step.
        currentV.y += -gravity * Time.deltaTime;					/* apply gravity */
        float newY = pos.y;											/* current Y */
        newY += currentV.y * Time.deltaTime;						/* new position of y */

        // Horizontal motion uses the launch velocity, which never changes after launch.
        pos.x += launchV.x * Time.deltaTime;						/* move object forward on x-axis */
        pos.z += launchV.z * Time.deltaTime;						/* move object forward on z-axis */

        this.transform.position = new Vector3( pos.x, newY, pos.z );/* set new position */

        /* update rotation of object */
        float angle = Mathf.Atan2(currentV.y, currentV.x);			/* angle determined by ycom/xcom */
        // Atan2 gives radians from the +x axis; minus 90 degrees makes the object's up axis point
        // along the motion, so a straight drop gives -180.
        this.transform.localRotation = Quaternion.Euler(0, 0, (180f * angle / Mathf.PI) - 90);
        time += Time.deltaTime;
    }
}
