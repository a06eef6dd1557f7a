/*
 * Builds a horizontal score bar with one segment for each score type that has a positive value in
 * the current stage score. It then grows a shared clip width across the segments at ProgressSpeed.
 * Awake measures widths, Initalize builds segments, and SetDuration sets the speed that starts the
 * animation. OnUpdate advances overallClipperWidth and currentBarItemId, pausing progressWaitTime
 * at each segment end and updating the info text with the partial score. After the animation
 * stops, tapping a segment shows its full score.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo;

[RequireComponent(typeof(exClipping))]
public class UIResult_ScoreProgressBar : UIEntity 
{
    public UIResult_ScoreProgressBarItem barTemplate;
    public exTextureInfo[] barTexInfo;
    public Transform barInfo;
    public Transform barInfoPointer;
    public UITextIcon barInfoText;
    public Transform starPointer;
    public float progressWaitTime = 1f;  
    
    // private member
    private float fullWidth;
    private float offsetWidth;     // 0.5 width (center pivot)
    private float overallClipperWidth;
    private List<UIResult_ScoreProgressBarItem> barItems;
    private int currentBarItemId;
    private int nextStarRequireBarItemId;
    private bool showProgress = false;
    private float progressStartTime;
    private ex3DSprite barInfoSprite;
    
    private float showSpeed; // the only way to show animation
    /// <summary>
    /// Any nonzero value starts the animation, and 0 stops it.
    /// </summary>
    public float ProgressSpeed
    {
        get { return showSpeed; }
        set 
        {
            showSpeed = value;
            showProgress = (showSpeed != 0f) ? true : false;
        }
    }
    
    public override void Awake()
    {
        fullWidth = GetComponent<ex3DSprite>().width;
        offsetWidth = barTemplate.GetComponent<ex3DSprite>().width / 2f;
    }
    
    /// <summary>
    /// If TotalScore is 0 or less, no segments are built, barItems stays null and the animation can
    /// never start. The template is hidden in every case. Each positive type gets a fixed
    /// half-template-width share plus a share of the rest proportional to its score.
    /// </summary>
    public void Initalize()
    {
        StageScore stageScore = Stage.Current.Logic.StageScore;
        float totalScore = stageScore.TotalScore;
        if (totalScore > 0f)
        {
            int typeCount = 6;
				float offsetRatio = 0f;
				float offsetScaled = offsetWidth/fullWidth;
            for (int i = 0; i < typeCount; i++)
            {
                float s = stageScore.GetScore((StageScore.eScoreTypeId) i);
                if (s <= 0f)
                {
                    continue;
                }
					offsetRatio += offsetScaled; 
            }
				float ratioLeft = 1f - offsetRatio;
				
				UIResult_ScoreProgressBarItem.BarWidth = fullWidth;
            barItems = new List<UIResult_ScoreProgressBarItem>();
            for (int i = 0; i < typeCount; i++)
            {
                float s = stageScore.GetScore((StageScore.eScoreTypeId) i);
                if (s <= 0f)
                {
                    continue;
                } 
					// Example: fullWidth 1000 and offsetWidth 50 give offsetScaled 0.05. Three
					// positive types leave ratioLeft 0.85. A type with 60% of the total gets 0.6 *
					// 0.85 + 0.05 = 0.56.
					float scaledRatio = (s/totalScore)*ratioLeft + offsetScaled;
					// barTexInfo is indexed by score type, so it needs an entry at every index
					// whose score is positive.
					UIResult_ScoreProgressBarItem item = UIResult_ScoreProgressBarItem.Create(i, barTemplate, scaledRatio, barTexInfo[i], offsetWidth);
                item.SetPosRightOf((barItems.Count > 0) ? barItems[barItems.Count - 1] : null); 
                barItems.Add(item);
            }
            
            // -1 matches no segment, so the animation stops only after the last segment.
            nextStarRequireBarItemId = -1;
        
            // Only the last segment is trimmed by offsetWidth, and its divider is hidden.
            barItems[barItems.Count - 1].sprite.width -= offsetWidth; // hacky ->> 
            barItems[barItems.Count - 1].IsFinalBar = true;
            barItems[barItems.Count - 1].divider.gameObject.SetActive(false);
            barItems[0].IsFirstBar = true;
            
            GuiManager.Instance.RefreshCache();
        }
        
        barTemplate.gameObject.SetActive(false);    
        barInfoSprite = barInfo.GetComponent<ex3DSprite>(); // pre-cache
    }
    
    /// <summary>
    /// Clones starPointer once per possible star stick and places each clone at its unlock
    /// requirement along the bar. Example: requirement 500, total 2000 and fullWidth 1000 put it
    /// 250 units from the base. The template itself is then hidden.
    /// </summary>
    private void PlaceStars(float totalScore)
    {
        if (!GameData.Instance.StageData.HaveStarSticks(Stage.Current.Resource.Id))
        {
            return;
        }
        
        Vector3 basePos = starPointer.localPosition;
        for (int i = 0; i < Stage.Current.Logic.MaxStarStickCount; i++)
        {
            Transform star = (Transform) GameObject.Instantiate(starPointer);
            star.parent = starPointer.parent;
            star.localRotation = starPointer.localRotation;
            
            float reqMeter = Stage.Current.Resource.GetProperties(i).StarstickUnlock.ReqValues[0];
            star.localPosition = basePos + new Vector3(reqMeter/totalScore * fullWidth, 0f, 0f);
        }
        
        starPointer.gameObject.SetActive(false);
    }
    
    public override void OnUpdate(float deltaT)
    {
        AnimateScoreBar(deltaT);
    }
    
    /// <summary>
    /// The pauses between segments are subtracted first, with at least 0.5 s kept. Example:
    /// duration 5, three segments and a 1 s wait leave 3 s, giving about 333 units per second.
    /// </summary>
    public void SetDuration(float duration)
    {
        if (barItems == null || barItems.Count <= 0)
        {
            return;
        }
        
        duration -= progressWaitTime * (barItems.Count - 1);
        duration = Mathf.Max(duration, 0.5f); // min duration
        ProgressSpeed = fullWidth / duration;
    }
    
    private void AnimateScoreBar(float deltaT)
    {
        if (!showProgress)
        {
            return;
        }
        
        // Waits out the pause set at the previous segment end.
        if (progressStartTime < Time.time)
        {
            UIResult_ScoreProgressBarItem item = barItems[currentBarItemId];
            if (overallClipperWidth < item.EndPt) 
            {
                int prevId = currentBarItemId;
                    
                float nextOverallWidth = overallClipperWidth + showSpeed * deltaT;
                // Snaps to the segment end so the width never overshoots into the next segment
                // within one frame.
                if (nextOverallWidth >= item.EndPt)
                {
                    nextOverallWidth = item.EndPt;
                    currentBarItemId++;
                    
                    // check if no more progress is needed
                    if (currentBarItemId >= barItems.Count || currentBarItemId == nextStarRequireBarItemId)
                    {
                        showProgress = false;
                        overallClipperWidth = nextOverallWidth;
                        UpdateOverallClips(nextOverallWidth);
                        UpdateBarInfo(prevId);
                        return;
                    }
                    
                    progressStartTime = Time.time + progressWaitTime;
                }
                
                // default
                overallClipperWidth = nextOverallWidth;
                UpdateOverallClips(nextOverallWidth);
                UpdateBarInfo(prevId);
            }
        } 
    }
        
    /// <summary>
    /// Consumes the width segment by segment: fully covered segments are unclipped with -1, and the
    /// first partly covered one gets the remainder. Example: segments of 300 and 400 with width 500
    /// give -1 and 200. Later segments keep their previous clip.
    /// </summary>
    private void UpdateOverallClips(float width)
    {
        for (int i = 0; i < barItems.Count; i++)
        {
            UIResult_ScoreProgressBarItem item = barItems[i];
            
            if (width < item.Width)
            {
                item.SetClipWidth(width);
                break;
            }
            
            width -= item.Width;
            item.SetClipWidth(-1f); // set clipper off
        } 
    }
            
    private void UpdateBarInfo(int barId)
    {
        if (barId < barItems.Count) 
        {   
            // Desc is a format string, and the score is truncated to int before formatting.
            float score = barItems[barId].GetPartialScore(overallClipperWidth);
            string desc = barItems[barId].Desc;
            
            barInfoText.SetText(
                    string.Format(desc, (int) score), 
                    UITextIcon.eHintBubble.WHITE_BUBBLE
                ); // force to format to int
        }
    }
    
    /// <summary>
    /// Moves the pointer to the bar's world x plus the clip width times the parent scale. It
    /// resizes the bubble to its text and clamps the bubble so it stays inside the camera2d screen
    /// edges.
    /// </summary>
    private void UpdateBarInfoPosition()
    {
        // 1. get progressBar scale
        float parentScale = transform.parent.lossyScale.x;
        
        // 2. find x
        Vector3 point = barInfoPointer.position;
        point.x = transform.position.x + (overallClipperWidth * parentScale);
        barInfoPointer.position = point;
        
        // 3. clamp the info bubble in[0, screenWidth]
        barInfoSprite.width = barInfoText.GetSize().x / barInfoText.transform.lossyScale.x + 100f;
        
        float minScreenSpace = Hud.Instance.camera2d.ScreenToWorldPoint(Vector3.zero).x;
        float tempSpriteWidth = barInfoSprite.width / 2f;
        minScreenSpace += tempSpriteWidth;
             
        float maxScreenSpace = Hud.Instance.camera2d.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)).x;
        tempSpriteWidth = barInfoSprite.width / 2f;
        maxScreenSpace -= tempSpriteWidth;
            
        Vector3 pos = barInfo.transform.position;
        pos.x = Mathf.Clamp(point.x, minScreenSpace, maxScreenSpace);
        barInfo.transform.position = pos; 
    } 
    
    /// <summary>
    /// Same clamping as the other overload, but the pointer is positioned from a local x instead of
    /// the clip width.
    /// </summary>
    private void UpdateBarInfoPosition(float localX)
    {
        Vector3 point = barInfoPointer.localPosition;
        point.x = localX;
        barInfoPointer.localPosition = point;
        
        // 3. clamp the info bubble in[0, screenWidth]
        barInfoSprite.width = barInfoText.GetSize().x / barInfoText.transform.lossyScale.x + 100f;
        
        float minScreenSpace = Hud.Instance.camera2d.ScreenToWorldPoint(Vector3.zero).x;
        minScreenSpace += barInfoSprite.width / 2f;
             
        float maxScreenSpace = Hud.Instance.camera2d.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)).x;
        maxScreenSpace -= barInfoSprite.width / 2f;
            
        Vector3 pos = barInfo.transform.position;
        pos.x = Mathf.Clamp(barInfoPointer.transform.position.x, minScreenSpace, maxScreenSpace);
        barInfo.transform.position = pos; 
    } 

    /// <summary>
    /// Sums the full scores of finished segments and the partial score of the current one,
    /// truncated to int.
    /// </summary>
    public int GetProgressScore()
    {
        if (barItems == null || barItems.Count <= 0)
        {
            return 0;
        }
        
        float progressScore = 0f;
        for (int i = 0; i < currentBarItemId; i++)
        {
            progressScore += barItems[i].GetFullScore();
        }

        if (currentBarItemId < barItems.Count)
        {
            progressScore += barItems[currentBarItemId].GetPartialScore(overallClipperWidth);    
        }
        
        return (int) progressScore;
    }
    
    public override bool OnDown(Vector2 pos)
    {
        // Returns true while the bar is animating, or when the ray hits no collider.
        if (showProgress)
        {
            return true;
        }

        Vector2 origin = Camera.main.ScreenToWorldPoint(pos);
        // A zero-direction ray reports the collider at the touch point.
        RaycastHit2D hit = Physics2D.Raycast(origin, Vector2.zero, float.MaxValue, Camera.main.cullingMask);
        if (hit.collider == null)
        {
            return true;
        }
        
        bool hitFlag = false; 
        if (barItems == null)
        {
            return hitFlag;
        }
        float local = transform.InverseTransformPoint(hit.point).x;
        foreach (UIResult_ScoreProgressBarItem item in barItems)
        {
            // Points on a segment boundary match no segment. Every other segment has its focus
            // cleared.
            if (local > item.StartPt && local < item.EndPt)
            {
                barInfoText.SetText(
                        string.Format(item.Desc, item.GetFullScore()), 
                        UITextIcon.eHintBubble.WHITE_BUBBLE
                    ); 
                item.SetFocus(true);
                hitFlag = true;
            }
            else
            {
                item.SetFocus(false);
            }
        }
        
        return hitFlag;
    }
}
