/*
 * Averages instantaneous frame rates over frameUpdate + 1 frames and returns the last rounded
 * average, which is 0 until the first one is computed.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StFPS
{
    private static List<float> fpsBuffer = new List<float>();
    private static float fpsB;
    private static int fps;

    public static int Counter(int frameUpdate, float deltaTime)
    {
        int bufferCount = fpsBuffer.Count;
        // With frameUpdate 2, calls one to three add samples; the fourth averages those three and
        // starts a new buffer holding its own sample.
        if (bufferCount <= frameUpdate)
        {
            fpsBuffer.Add(1 / deltaTime);
        }
        else
        {
            for (int i = 0; i < bufferCount; i++)
            {
                fpsB += fpsBuffer[i];
            }
            fpsBuffer = new List<float>() { 1 / deltaTime };
            fpsB = fpsB / bufferCount;
            fps = Mathf.RoundToInt(fpsB);
            fpsB = 0;
        }
        return fps;
    }
}
