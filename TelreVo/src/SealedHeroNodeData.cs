using System;
using UnityEngine;

[Serializable]
public class SealedHeroNodeData {
    public string id;
    public Vector3 position;

    /// <summary>
    /// Only id is set here; position keeps its default, Vector3.zero, until assigned.
    /// </summary>
    public SealedHeroNodeData(string _id) {
        this.id = _id;
    }
}
