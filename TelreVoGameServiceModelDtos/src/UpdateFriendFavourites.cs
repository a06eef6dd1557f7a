/*
 * Request pairing each friend id with a flag. A list of pairs, unlike a dictionary, can hold the
 * same id more than once.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UpdateFriendFavourites
    {
        public List<KeyValuePair<string, bool>> Settings { get; set; }
    }
}
