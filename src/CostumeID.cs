/*
 * Serializable pairing of a QuipActor with a Costume value.
 */
using System;

using UnityEngine;

[Serializable]
public class CostumeID {
    public QuipActor Actor;
    public Costume CostumeCode;
}
