/*
 * Holds no state or behavior; it only has a parameterless constructor.
 */
using UnityEngine;

public class LocSystem
{
    public LocSystem() {}
    }
