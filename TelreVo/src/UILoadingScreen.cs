/*
 * Scales the loading image by the GUI camera's aspect over 4:3 in Awake, then calls RandomHint in
 * Start.
 */
using UnityEngine;

public class UILoadingScreen : MonoBehaviour
{
    public ex3DSprite image;
    public Camera guiCam;
    public TextMesh hint;

    void Awake()
    {
        const float TargetAspect = 4f / 3f;
        // For example, a 16:9 camera gives 1.778/1.333 ≈ 1.33, so a 1000x750 image becomes about
        // 1333x1000.
        var aspect = guiCam.aspect / TargetAspect;

        if (null != image)
        {
            var w = image.width;
            var h = image.height;

            image.width = w * aspect;
            image.height = h * aspect;
        }
    }

    void Start()
    {
        RandomHint();
    }

    void RandomHint()
    {
    }

}
