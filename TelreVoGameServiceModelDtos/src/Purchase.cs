/*
 * Names the shop item through a single eShopId value.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class Purchase
    {
        public eShopId ShopItem { get; set; }
    }
}
