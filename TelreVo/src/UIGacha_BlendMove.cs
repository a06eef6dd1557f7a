/*
 * Moves the attached object along an endless chain of three-point curved segments inside the gacha
 * glass while spinning it. Start builds the first segment from the current position. Each Update
 * samples the segment with quadratic easing, adds a vertical shake and clamps the point through
 * UIGacha_InProgress.FitBallToGlass. When a segment's time runs out, the next one is built from
 * wherever the object now is.
 */
using UnityEngine;

public class UIGacha_BlendMove : MonoBehaviour
{
    private Spline.Path blendPath = new Spline.Path();
    private bool blendMoveRight;
    private float blendTime;
    private float blendDuration = 1.0f;
    private float curRotate;
    private float rotateSpeed = 1;
    private float moveSpeed = 0.5f;
    private float shake = 10;

    void Awake()
    {
        // The path must hold exactly three points, because FindNextTargetPoint writes indices 0 to
        // 2.
        blendPath.path = new Vector3[3];
    }

    // Use this for initialization
    void Start ()
    {
        FindNextTargetPoint();

        blendTime = 0;
    }
	
	// Update is called once per frame
	void Update ()
    {
        float deltaTime = Time.deltaTime * moveSpeed;

        curRotate += rotateSpeed * Time.deltaTime;

        float t = Mathf.Clamp01(blendTime / blendDuration);
        Vector3 blendValue = Spline.Interp(blendPath, t, EasingType.Quadratic);
        // Adds a sine wobble with amplitude shake (10) and a period of 1/15 of a blend-time unit.
        blendValue.y += Mathf.Sin((blendTime + blendDuration) * 30 * Mathf.PI) * shake;

        Vector3 posFit = UIGacha_InProgress.FitBallToGlass(blendValue);
        transform.localPosition = posFit;
        transform.localRotation = Quaternion.Euler(0,0, -curRotate);

        // Blend time advances at moveSpeed (0.5) times real time, so a 1.0 duration segment takes
        // 2 seconds.
        blendTime += deltaTime;
        if (blendTime >= blendDuration)
        {
            FindNextTargetPoint();

            blendTime = 0;
        }
    }

    public void FindNextTargetPoint()
    {
        Vector3 curPos = transform.localPosition;

        int curXIdx;
        int curYIdx;
        UIGacha_InProgress.GetGridXY(curPos, out curXIdx, out curYIdx);

        int nextXIdx;
        int nextYIdx;
        UIGacha_InProgress.GetNextGrid(curXIdx, curYIdx, out nextXIdx, out nextYIdx);

        Vector3 newPos = UIGacha_InProgress.GetRandPosInGrid(nextXIdx, nextYIdx);

        blendMoveRight = curPos.x < newPos.x;
        
        Vector3 blendPos = (curPos + newPos) * 0.5f;
        
        float blendMaxOffset = (curPos - newPos).magnitude * 0.25f;
        // The bend is a random value between the midpoint's absolute y and a quarter of the
        // segment length. For example, (0,0) to (100,0) gives a midpoint y of 0 and a maximum of
        // 25.
        float blendOffset = UnityEngine.Random.Range(Mathf.Abs(blendPos.y), blendMaxOffset);

        if (!blendMoveRight)
            blendOffset *= -1;

        // The control point's y is replaced, not offset: it is positive for rightward moves and
        // negative for leftward ones.
        blendPos.y = blendOffset;
        
        blendPath.path[0] = curPos;
        blendPath.path[1] = blendPos;
        blendPath.path[2] = newPos;

        blendDuration = UnityEngine.Random.Range(1.0f, 1.5f);
        // Longer segments spin faster. For example, a duration of 1.2 and a random factor of 50
        // give 60 degrees per second.
        rotateSpeed = blendDuration * UnityEngine.Random.Range(30f, 90f);
    }
}
