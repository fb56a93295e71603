/*
 * Keeps a two-point LineRenderer stretched between a core transform and a shell transform,
 * refreshes both ends every frame, and places the sound object at their midpoint. Awake sets the
 * line once so it is correct before the first Update.
 */
using UnityEngine;

public class NutBossConnectors : MonoBehaviour
{
    [SerializeField] private LineRenderer connectionLine;
    [SerializeField] private Transform linePosCore;
    [SerializeField] private Transform linePosShell;
    [SerializeField] private Transform soundObject;

    Vector3[] linePos = new Vector3[2];

    private void Awake()
    {
        linePos[0] = linePosCore.position;
        linePos[1] = linePosShell.position;
        connectionLine.SetPositions(linePos);
    }

    private void Update()
    {
        // Assigning to Vector2 drops z, so both line ends and the midpoint lie at z = 0.
        Vector2 corePos = linePosCore.position;
        Vector2 shellPos = linePosShell.position;

        linePos[0] = corePos;
        linePos[1] = shellPos;

        soundObject.position = (shellPos + corePos) / 2;

        connectionLine.SetPositions(linePos);
    }
}
