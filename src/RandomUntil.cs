/*
 * Lazily creates one shared System.Random, seeded from a new GUID's hash, and returns integers
 * from min up to, but excluding, max.
 */
using System;
using UnityEngine;

public class RandomUntil
{    
    private static System.Random rand;

    public static int NextInt(int min, int max)
    {
        if (rand == null)
        {
            rand = new System.Random(Guid.NewGuid().GetHashCode());
        }
        return rand.Next(min, max);
    }
}
