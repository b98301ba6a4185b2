/*
 * Groups a material and three integer settings with defaults.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets Unity serialize instances nested inside other serialized objects.
/// </summary>
[System.Serializable]
public class Settings
{
    [SerializeField] public Material material;
    [SerializeField] public int scale = 1;
    [SerializeField] public int zoom = 1;
    [SerializeField] public int offset = 10;
}
