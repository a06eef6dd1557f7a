/*
 * Holds inspector references to a campaign banner's button and sprite.
 */
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;

public class UICampaignBanner : UIEntity
{
    public UIButton btnButton;
    public ex3DSprite sprBanner;
}
