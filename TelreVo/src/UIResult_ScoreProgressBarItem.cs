/*
 * Builds and lays out one segment of a segmented score bar, with one segment per score type.
 * Create clones a template segment, sizes it from the shared BarWidth, and sets its letter label
 * and description. SetPosRightOf then chains segments left to right, so each segment's
 * StartPt/EndPt range follows the previous one's. SetClipWidth reveals a segment by widening its
 * clip and collider, and GetPartialScore turns a bar position into that segment's share of the
 * score. BarWidth must be set before Create, since Create reads it.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIResult_ScoreProgressBarItem : UIEntity
{
    public exAtlas atlas;
    public Transform divider;
    public UITextMeshShadow label;
    public ex3DSprite labelSprite;
    /// <summary>
    /// Shared by every segment; a segment's Width is its weight times this value.
    /// </summary>
    public static float BarWidth { get; set; }
    public StageScore.eScoreTypeId ScoreType { get; set; }

    private const string ClickTextureInfoName = "Puzzle_Continue_scoreBG-{0}_click";
    private const string InactiveTextureInfoName = "Puzzle_Continue_scoreBG-{0}_inactive";
    public ex3DSprite sprite { get; private set; }
    public float StartPt { get; set; }
    public float EndPt { get; set; }

    public string Desc { get; private set; }
    public float Width { get; set; }
    public float Score { get; set; }

    BoxCollider2D col;
    exClipping clipper;
    /// <summary>
    /// Horizontal overlap in local units, taken from Create's offset, that lets neighbouring
    /// sprites' borders overlap.
    /// </summary>
    float xOffset;

    public bool IsFirstBar { get; set; }
    public bool IsFinalBar { get; set; }

    public static UIResult_ScoreProgressBarItem Create(int id, UIResult_ScoreProgressBarItem barItem, float weight, 
        exTextureInfo texInfo, float offset)
    {
        // The clone takes the template's parent and position. Negative ids skip the score lookup.
        UIResult_ScoreProgressBarItem item = (UIResult_ScoreProgressBarItem)UIResult_ScoreProgressBarItem.Instantiate(barItem);

        if (id >= 0)
        {
            item.ScoreType = (StageScore.eScoreTypeId)id;
            item.Score = TelreVo.Stage.Current.Logic.StageScore.GetScore(item.ScoreType);
        }

        item.transform.parent = barItem.transform.parent;
        item.transform.position = barItem.transform.position;
        // Example: a BarWidth of 600 and a weight of 0.25 give a Width of 150.
        item.Width = weight * BarWidth;
        item.xOffset = offset;


        item.clipper = item.GetComponent<exClipping>();
        // The segment starts fully clipped, so it stays invisible until SetClipWidth widens it.
        item.clipper.width = 0f;
        item.sprite.SetClip(item.clipper);

        item.sprite.textureInfo = texInfo;
        item.col = item.GetComponent<BoxCollider2D>();

        Vector3 pos = item.label.transform.localPosition;
        // Centres the letter label and its background over the segment, shifted by the overlap
        // offset.
        pos.x = item.Width / 2f + offset;
        item.label.transform.localPosition = pos;
        item.labelSprite.transform.localPosition = pos;

        // Each score type gets a one-letter label. SetFocus must follow SetText, because it builds
        // the background sprite name from the label text. Desc keeps a {0} slot for the value,
        // except for id -1.
        switch (id)
        {
            case (int)StageScore.eScoreTypeId.Normal:
                item.label.SetText("N");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressNotes) + ": {0}";
                break;
            case (int)StageScore.eScoreTypeId.ComboBonus:
                item.label.SetText("C");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressCombo) + ": {0}";
                break;
            case (int)StageScore.eScoreTypeId.TechnicalBonus:
                item.label.SetText("T");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressTempo) + ": {0}";
                break;
            case (int)StageScore.eScoreTypeId.ItemBonus:
                item.label.SetText("I");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressTechnique) + ": {0}";
                break;
            case (int)StageScore.eScoreTypeId.MedalBonus:
                item.label.SetText("M");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressItem) + ": {0}";
                break;
            case (int)StageScore.eScoreTypeId.SecretBonus:
                item.label.SetText("S");
                item.label.SetActive(false);
                item.SetFocus(false);
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressSpeed) + ": {0}";
                break;
            case -1:
                item.label.SetText("R");
                item.Desc = GameData.Instance.Localization.Get(eLocalizationId.ScorePanelProgressRds);
                break;
            default:
                item.label.SetText("X");
                item.Desc = "new unhandled: {0}";
                break;
        }


        // Adding the label to the clipper means it only appears once the revealed width reaches
        // it.
        item.clipper.Add(item.label.gameObject);

        return item;
    }

    public override void Awake()
    {
        sprite = GetComponent<ex3DSprite>();
    }

    /// <summary>
    /// Places this segment right after item, or at 0 when item is null. Example with xOffset 5 and
    /// Width 100, after a predecessor ending at 150: position 145, StartPt 150, EndPt 250, sprite
    /// width 110, divider at 105. The first segment gets one offset of extra sprite width; later
    /// segments get two.
    /// </summary>
    public void SetPosRightOf(UIResult_ScoreProgressBarItem item)
    {
        float xOffsetOutter = xOffset;
        Vector3 pos = transform.localPosition;
        if (item)
        {
            pos.x = item.EndPt - xOffset;   // create some overlap for sprite borders
            StartPt= item.EndPt;
            xOffsetOutter *= 2f;
        }
        else
        {
            StartPt = 0f;
        }

        transform.localPosition = pos;
        EndPt = StartPt + Width;
        sprite.width = Width + xOffsetOutter;

        pos = divider.localPosition;
        pos.x = sprite.width - xOffset;
        divider.localPosition = pos;
    }

    public float GetPartialScore(float posX)
    {
        // Maps posX into this segment's range. For example, StartPt 150, EndPt 250 and posX 200
        // give half of Score; positions outside the range give none or all of it.
        float scoreNorm = (posX - StartPt) / (EndPt - StartPt);
        scoreNorm = Mathf.Clamp01(scoreNorm);
        return Score * scoreNorm;
    }

    public int GetFullScore()
    {
        return Mathf.RoundToInt(Score);
    }

    public void SetClipWidth(float width = -1f)
    {
        Vector2 colSize = col.size;
        Vector2 colCenter = col.center;
        // -1 means reveal the whole sprite. Non-final segments leave out the trailing overlap,
        // which the next segment's sprite covers.
        if (width == -1f)
        {
            float finalWidth = sprite.width;
            if (!IsFinalBar)
            {
                finalWidth -= xOffset;
            }

            clipper.width = finalWidth;
            colSize.x = finalWidth;
            colCenter.x = finalWidth / 2f;
            col.size = colSize;
            col.center = colCenter;
        }
        else
        {
            // Later segments sit xOffset to the left of their StartPt, so they need that much more
            // width to reveal the same amount.
            if (IsFirstBar)
            {
                clipper.width = width;
            }
            else
            {
                clipper.width = width + xOffset;
            }
            // The collider is kept the same size as the revealed part and anchored at its left
            // edge.
            colSize.x = clipper.width;
            colCenter.x = clipper.width / 2f;
            col.size = colSize;
            col.center = colCenter;
        }
    }

    public void SetFocus(bool isFocus)
    {
        string labelStr = label.GetText();
        // Chooses the click or inactive background variant named after the label letter.
        string infoNameSTR = (isFocus) ? ClickTextureInfoName : InactiveTextureInfoName;
        labelSprite.textureInfo = atlas.GetTextureInfoByName(string.Format(infoNameSTR, labelStr));
    }
}
