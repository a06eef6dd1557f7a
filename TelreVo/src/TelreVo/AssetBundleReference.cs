/*
 * Settable holder that lets an AssetBundle be passed around by reference.
 */
using UnityEngine;

namespace TelreVo
{
    public class AssetBundleReference
    {
        public AssetBundleReference() { }
        public AssetBundle Bundle { get; set; }
    }
}
