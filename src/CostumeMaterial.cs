/*
 * Serializable pairing of a Costume value with a body Material.
 */
using System;
using UnityEngine;

[Serializable]
public class CostumeMaterial {
    public Costume CostumeCode;
    public Material BodyMaterial;
}
