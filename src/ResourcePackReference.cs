/*
 * Unity asset that holds an array of object references edited in the Inspector.
 */
using System;
using UnityEngine;

public class ResourcePackReference : ScriptableObject
{
    public UnityEngine.Object[] resources;
}
