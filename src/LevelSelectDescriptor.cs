/*
 * Serializable pairing of a load level, play level and preview texture.
 */
using System;
using UnityEngine;
[Serializable]
public class LevelSelectDescriptor
{
    public LevelName loadLevel;
    public LevelName playLevel;
    public Texture previewTexture;
}
