/*
 * Runs the console engine loop, with MainScene.Build building the scene.
 */
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        EngineLoop.Run(MainScene.Build);
    }
}
