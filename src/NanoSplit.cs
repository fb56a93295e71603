/*
 * Splits the ball into pooled minis on a level-element hit and later merges them back. The hit
 * fans the minis out around the direction of travel and hides the main ball. After
 * secondsTillMerge, a coroutine raycasts for a free spot around the split point, glides every mini
 * there and re-enables the main ball at that spot. CancelSplit, also reached when the boss door
 * reports false, skips the glide and restores the main ball at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NanoSplit : BallChip {

    [Header("Minis Settings")]
    [SerializeField] private int minisAmount = 3;
    [SerializeField] private GameObject miniPrefab;
    [SerializeField] private BallStats miniStats;
    [SerializeField] private float miniSpeedMultiplier = 1.5f;
    private Vector2[] spawnDirections;
    private List<Ball> spawnedMinis;
    [SerializeField] private float secondsTillMerge = 3f;
    private bool isSplit;

    [Header("Detection")]
    [Range(0, 360)]
    [SerializeField] private float spreadAngle = 115f;
    private Vector2 spreadDirection = Vector2.up;
    [SerializeField] private bool isDebug;
    [SerializeField] private int rayAmount = 16;
    [SerializeField] private float rayLength = 3f;
    [Range(1, 20)]
    [SerializeField] private int raySegments = 8;
    [SerializeField] private LayerMask hitLayer;
    private List<Vector2> noHitPoints;

    [Header("MainBall Toggle References")]
    [SerializeField] private List<Transform> toggleTransforms;
    [SerializeField] private Collider2D[] toggleColls;
    private List<Transform> otherChips;
    [Header("Merging")]
    [SerializeField] private float mergePerformDuration = 2f;
    private Vector2 mergePosition;
    private Vector2 lastMainPosition;

    [Header("Sound")]
    [SerializeField] private FMODSlimeBallSoundController _soundController;
    [SerializeField] private string _mergeSoundDelayParameter = "Slime_Ball_Merge_Delay";

    #region - Basis -

    public override void Setup() {
        spawnedMinis = new List<Ball>();
        // Sets the FMOD merge delay parameter to mergePerformDuration minus 0.225 seconds; e.g. 2
        // gives 1.775.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(_mergeSoundDelayParameter, mergePerformDuration - 0.225f);
        minisAmount = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("count")];
        // Copies the main ball's Dmg into miniStats, which each mini then gets as its Stats.
        miniStats.Dmg = MyBall.Stats.Dmg;
        // The pool holds 'count' minis, created inactive at the origin. SpawnMinis indexes it with
        // minisAmount directions, so both sizes match.
        for (int i = 0; i < minisAmount; i++) {
            var temp = Instantiate(miniPrefab, Vector2.zero, Quaternion.identity);
            temp.SetActive(false);
            Ball newMini = temp.GetComponent<Ball>();
            newMini.Stats = miniStats;
            newMini.RBody = newMini.GetComponent<Rigidbody2D>();
            spawnedMinis.Add(newMini);
        }

        //get other chips
        otherChips = new();
        // Collects every sibling under the parent except objects carrying NanoSplit, so
        // ToggleMainBall can hide the other chips during a split.
        foreach (Transform child in transform.parent) {
            if (child.gameObject.GetComponent<NanoSplit>() == null) {
                otherChips.Add(child);
            }
        }
    }

    #endregion

    #region - Spawn and Merge -

    public override void ActionBind() {
        MyBall.LevelElementHit += OnLevelElementsHit;

        // Liste alle Objekten, die den Tag 'LevelElements' haben
        GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag("LevelElements");

        if (objectsWithTag != null) {
            // Finde die erste Tür; unter der Annahme, dass es nur eine gibt
            bossDoor = objectsWithTag.Where(go => go.GetComponent<Door>() != null)
                                     .FirstOrDefault()?.GetComponent<Door>();
        }
        // Check if Door found before trying to access event
        if (bossDoor != null) {
            // BossMerge removes this subscription itself after the first door update.
            bossDoor.GetComponent<Door>().OnDoorUpdate += BossMerge;
        }
    }

    public override void ActionUnBind() {
        MyBall.LevelElementHit -= OnLevelElementsHit;
        if (bossDoor != null) {
            bossDoor.GetComponent<Door>().OnDoorUpdate -= BossMerge;
        }
    }

    /// <summary>
    /// Hides (false) or restores (true) the main ball. Both directions zero the velocity, save the
    /// current position in lastMainPosition and move the ball to mergePosition. On hide,
    /// lastMainPosition becomes the split point, which GenerateRandomMergePosition casts rays from
    /// and the cancel path restores to.
    /// </summary>
    private void ToggleMainBall(bool isActive) {
        foreach (var toggleTransform in toggleTransforms) {
            toggleTransform.gameObject.SetActive(isActive);
        }
        foreach (var otherChip in otherChips) {
            otherChip.gameObject.SetActive(isActive);
        }
        foreach (var toggleColl in toggleColls) {
            toggleColl.enabled = isActive;
        }

        MyBall.RBody.gravityScale = isActive ? 1f : 0f;
        MyBall.RBody.velocity = Vector2.zero;
        lastMainPosition = MyBall.transform.position;
        MyBall.transform.position = mergePosition;
        Debug.Log($"lastMainPosition: {lastMainPosition}, mergePosition: {mergePosition}");
        if (MyBall.gameObject.activeSelf) {
            MyBall.RBody.AddTorque(10f);
        }
    }

    /// <summary>
    /// Must run before ToggleMainBall(false), which zeroes the velocity and moves the ball. Each
    /// mini starts at the main ball's current position, moving along its direction at the current
    /// speed times miniSpeedMultiplier; e.g. speed 10 and multiplier 1.5 give 15.
    /// </summary>
    private void SpawnMinis(Vector2[] directions) {
        float ballVelocity = MyBall.RBody.velocity.magnitude;
        for (int i = 0; i < directions.Length; i++) {
            spawnedMinis[i].transform.position = MyBall.transform.position;

            spawnedMinis[i].gameObject.SetActive(true);
            spawnedMinis[i].SetDamageMode(true);
            spawnedMinis[i].SetVelocity(directions[i] * ballVelocity * miniSpeedMultiplier);
            spawnedMinis[i].StartCheckVelocity();
        }
    }

    /// <summary>
    /// Fans amount unit vectors evenly across angle degrees, centred on direction. E.g. amount 3,
    /// angle 115 and direction (1,0) give a step of 57.5 and angles -57.5, 0 and 57.5. With amount
    /// 1 the single vector points along direction; with 0 the array is empty.
    /// </summary>
    public Vector2[] GenerateDirections(int amount, float angle, Vector2 direction) {
        Vector2[] directions = new Vector2[amount];

        // Startwinkel ist die halbe gespreizter Winkel links von der angegebenen Richtung
        float angleStep = amount > 1 ? angle / (amount - 1) : 0f;
        float startAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - (amount > 1 ? angle / 2 : 0f);
        for (int i = 0; i < amount; ++i) {
            // Winkel für aktuellen Ball; Start Winkel erhöht um Winkelschritt * Ball Index
            float currentAngle = startAngle + i * angleStep;

            // Umwandlung in kartesische Koordinaten
            float directionX = Mathf.Cos(Mathf.Deg2Rad * currentAngle);
            float directionY = Mathf.Sin(Mathf.Deg2Rad * currentAngle);

            // Speichern der Richtung
            directions[i] = new Vector2(directionX, directionY);
        }
        return directions;
    }

    /// <summary>
    /// Tests points on rayAmount rays turned counterclockwise from Vector2.up, at distances
    /// rayLength times 1 through raySegments minus 1, and keeps each point whose ray hits nothing
    /// on hitLayer. E.g. 16 rays and 8 segments of length 3 test 112 points at 22.5 degree steps.
    /// If every ray is blocked, the merge happens at the split point.
    /// </summary>
    private void GenerateRandomMergePosition() {
        noHitPoints = new List<Vector2>();
        float angleStep = 360f / rayAmount;  // 360 degrees divided by n (number of rays)

        for (int i = 1; i < raySegments; i++) {
            for (int j = 0; j < rayAmount; j++) {
                float angle = j * angleStep;
                Vector2 rayDirection = Quaternion.Euler(0, 0, angle) * Vector2.up;
                Vector2 noHitPoint = lastMainPosition + rayDirection * rayLength * i;
                RaycastHit2D hit = Physics2D.Raycast(lastMainPosition, rayDirection, rayLength * i, hitLayer);

                if (isDebug) {
                    Debug.DrawLine(lastMainPosition, noHitPoint, Color.yellow, 8f);
                }
                if (hit.collider == null && noHitPoint != lastMainPosition) {
                    if (isDebug) {
                        Debug.DrawLine(lastMainPosition, noHitPoint, Color.green, 8f);
                    }
                    noHitPoints.Add(noHitPoint);
                }
            }
        }

        if (noHitPoints.Any()) {
            mergePosition = noHitPoints[Random.Range(0, noHitPoints.Count)];
        }
        else {
            mergePosition = lastMainPosition;
        }
    }

    /// <summary>
    /// On the normal path, isSplit is cleared once the glides and the timed EnableMainBall have
    /// started, so CancelSplit has no effect during the glide. The cancel path has no yield, so it
    /// runs to its end inside StartCoroutine.
    /// </summary>
    IEnumerator StartMiniMerging(float secondsTillMerge, bool cancledSplit = false) {
        if (cancledSplit == false) {
            yield return new WaitForSeconds(secondsTillMerge);

            // find merge position
            GenerateRandomMergePosition();

            _soundController?.PlayMergeSound(mergePosition);

            foreach (Ball ball in spawnedMinis) {
                StartCoroutine(MoveBall(ball));
            }
            // Timed to match MoveBall's duration. Invoke is not a coroutine, so StopAllCoroutines
            // does not cancel it.
            Invoke(nameof(EnableMainBall), mergePerformDuration);
        }
        else {
            // on cancle do not move
            mergePosition = lastMainPosition;

            foreach (Ball ball in spawnedMinis) {
                ball.StopCheckVelocity();
                ball.SetDamageMode(false);
                ball.gameObject.SetActive(false);
            }
            EnableMainBall();
        }
        isSplit = false;
    }

    /// <summary>
    /// Glides one mini linearly to mergePosition over mergePerformDuration, with its velocity check
    /// stopped and damage mode on. Because the loop ends before t reaches 1, it then snaps the mini
    /// onto mergePosition and deactivates it.
    /// </summary>
    IEnumerator MoveBall(Ball miniBall) {
        miniBall.GetComponent<FMODMiniSlimeBallSoundController>().PlayPrepareMergeSound();

        Vector3 initialPosition = miniBall.transform.position;
        float startTime = Time.time;

        miniBall.StopCheckVelocity();
        miniBall.SetDamageMode(true);

        while (Time.time - startTime < mergePerformDuration) {
            float t = (Time.time - startTime) / mergePerformDuration;
            miniBall.transform.position = Vector3.Lerp(initialPosition, mergePosition, t);
            yield return null;
        }

        miniBall.transform.position = mergePosition;
        miniBall.SetDamageMode(false);
        miniBall.gameObject.SetActive(false);
    }

    private void EnableMainBall() {
        ToggleMainBall(true);
    }

    private void OnLevelElementsHit(Collision2D collision) {
        spreadDirection = MyBall.RBody.velocity.normalized;

        // Runs once: every child of the grandparent whose name contains 'Wrapper' joins
        // toggleTransforms and is hidden with the main ball from then on.
        if (isWrapperChecked == false) {
            for (int i = 0; i < transform.parent.parent.childCount; i++) {
                if (transform.parent.parent.GetChild(i).name.Contains("Wrapper")) {
                    toggleTransforms.Add(transform.parent.parent.GetChild(i));
                }
            }
            isWrapperChecked = true;
        }

        spawnDirections = GenerateDirections(minisAmount, spreadAngle, spreadDirection);
        SpawnMinis(spawnDirections);

        _soundController?.PlaySplitSound();

        isSplit = true;
        ToggleMainBall(false);
        StartCoroutine(StartMiniMerging(secondsTillMerge));
    }

    /// <summary>
    /// Stops this component's coroutines, including a pending merge wait and any glides, and then
    /// restores the main ball immediately.
    /// </summary>
    public void CancelSplit() {
        if (isSplit == false) {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(StartMiniMerging(0f, true));
    }
    #endregion

    #region - Extra -

    private Door bossDoor;
    private bool isWrapperChecked;

    /// <summary>
    /// A false door status sends the merge to the player's position. Any update, true or false,
    /// unsubscribes, so only the first one is handled.
    /// </summary>
    private void BossMerge(bool doorStatus) {
        if (doorStatus == false) {
            mergePosition = new(PlayerBehaviour.Instance.transform.position.x, PlayerBehaviour.Instance.transform.position.y);
            lastMainPosition = mergePosition;
            CancelSplit();
        }

        if (bossDoor != null) {
            bossDoor.GetComponent<Door>().OnDoorUpdate -= BossMerge;
        }
    }


    #endregion

    private void OnDrawGizmosSelected() {
        Vector2[] directions = GenerateDirections(minisAmount, spreadAngle, spreadDirection);
        Gizmos.color = Color.green;
        for (int i = 0; i < directions.Length; ++i) {
            Gizmos.DrawLine(transform.position, transform.position + (Vector3)directions[i]);
        }

        if (!isDebug) {
            return;
        }

        Gizmos.color = Color.blue;
        Vector2 position = transform.position;
        for (int i = 0; i < rayAmount; i++) {
            float angle = 360f / rayAmount * i;
            Vector2 dir = Quaternion.Euler(0, 0, angle) * Vector2.right;  // Standard direction for Gizmos
            Gizmos.DrawLine(position, position + dir * rayLength * raySegments);
        }
    }
}
