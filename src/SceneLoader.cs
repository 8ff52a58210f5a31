/*
 * Declares an empty class with no members; only imports are present.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader
{
}
