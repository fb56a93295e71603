using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens the wall holes and advances their states each time the boss hits a wall.
/// </summary>
public class HolesController : MonoBehaviour
{
    [SerializeField] private BigBugBossLogic bigBug;
    [SerializeField] private HoleScript[] holeArray;

    public void Init()
    {
        StartCoroutine(nameof(InitGates));
    }

    //Starts Gates animation to open them and changes Random the state of the Holes. Afterwards Boss is looking after the Wall-Hit status
    IEnumerator InitGates()
    {       
        foreach(var hole in holeArray)
        {
            hole.OpenGate();
        }
        yield return new WaitForSeconds(1);

        // Subscribed only after the gates have had one second to open.
        bigBug.WallHit += ChangeState;

        List<int> possibleValues = new List<int>() { 0, 1, 2 };
        Dictionary<int, int> counter = new Dictionary<int, int>() { { 0, 0 }, { 1, 0 }, { 2, 0 } };
        var startLength = possibleValues.Count;

        foreach (var hole in holeArray)
        {
            int rand = Random.Range(0, possibleValues.Count);
            int state = possibleValues[rand];
            hole.State = state;
            counter[state]++;

            // Each state can be used at most Length/3 + 1 times, e.g. 6 holes allow three of one
            // state, then it is no longer drawn.
            if (counter[state] > holeArray.Length / startLength)
            {
                possibleValues.Remove(state);
                continue;
            }
        }
    }

    /// <summary>
    /// Method that is called to trigger new state in hole. Changing holo1 state value trigger rest of holes to colum to the right. The spawn point is one rock will fall from.
    /// </summary>
    private void ChangeState()
    {
        for (int i = 0; i < holeArray.Length; i++)
        {
            // States cycle 0, 1, 2; a hole at 2 wraps to 0 and drops a rock.
            if (holeArray[i].State != 2)
            {
                holeArray[i].State++;
            }
            else
            {
                holeArray[i].State = 0;
                holeArray[i].SpawnRocks();
            }
        }
    }

    /// <summary>
    /// Method is unsubscribing from bigBug to avoid infinitive looping memory leak
    /// </summary>
    private void OnDestroy()
    {
        bigBug.WallHit -= ChangeState;
    }
}
