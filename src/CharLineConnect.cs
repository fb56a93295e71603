/*
 * Builds one energy line between every unordered pair of balls once the player spawns. Each frame,
 * a line is shown only while both its balls are active, enabled, in damage mode and have each
 * raised LeaveDmgMode since the pair was last reset. Init runs from the stage controller's
 * PlayerSpawnedCallback. Each BallConnection subscribes to its line's enemy hits and to both
 * balls' LeaveDmgMode events, and keeps the hit count for its pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharLineConnect : CharChip
{
    [SerializeField] GameObject connectionPrefab;
    [SerializeField] int hitsBeforeDestroy = 2;
    /// <summary>
    /// Damage value given to every line this chip creates.
    /// </summary>
    int damage = 10;

    Ball[] balls;

    List<BallConnection> connections;

    void OnEnable()
    {
        // The connection list is recreated each time the chip is enabled.
        connections = new List<BallConnection>();
        AbstractStageController.Instance.PlayerSpawnedCallback += Init;
    }
    void OnDisable()
    {
        AbstractStageController.Instance.PlayerSpawnedCallback -= Init;
    }

    private void Init()
    {
        // Inactive Ball objects are included in the search.
        balls = FindObjectsByType<Ball>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        // With no balls at all, the chip turns off its own Update.
        if (balls.Length < 1)
        {
            enabled = false;
            return;
        }

        int countStatIndex = this.StatNames.IndexOf("count");
        if (countStatIndex >= 0)
        {
            this.hitsBeforeDestroy = this.StatValues[countStatIndex];
        }

        // The self-check and the IsConnection check create each pair only once. With balls A, B
        // and C this gives AB, AC and BC and skips the reversed pairs, so n balls yield n(n-1)/2
        // lines.
        foreach (Ball ball1 in balls)
        {
            for (int i = 0; i < balls.Length; i++)
            {
                if (ball1 == balls[i] || IsConnection(ball1, balls[i]))
                {
                    continue;
                }
                var connectionObj = Instantiate(connectionPrefab, Vector3.zero, Quaternion.identity);
                EnergyLineBall energyLineBall = connectionObj.GetComponent<EnergyLineBall>();
                energyLineBall.damage = damage;
                // hitsBeforeDestroy is copied into each connection when it is created.
                connections.Add(new BallConnection(ball1, balls[i], energyLineBall, hitsBeforeDestroy));
            }
        }
    }

    private class BallConnection
    {
        public Ball ball1;
        public Ball ball2;
        public EnergyLineBall connection;
        int hitsBeforeDestroy;
        int currentHits;
        bool ball1Leaved;
        bool ball2Leaved;

        public BallConnection(Ball ball1, Ball ball2, EnergyLineBall connection, int hitsBeforeDestroy)
        {
            this.ball1 = ball1;
            this.ball2 = ball2;
            this.connection = connection;
            this.hitsBeforeDestroy = hitsBeforeDestroy;
            connection.OnEnemyHit += DisableConnection;
            ball1.LeaveDmgMode += () =>
            {
                ball1Leaved = true;
            };
            ball2.LeaveDmgMode += () =>
            {
                ball2Leaved = true;
            };
            UpdateEnergylinePositions();
        }

        private void DisableConnection()
        {
            // Each enemy hit counts toward the limit. When the limit is reached, both leave flags
            // and the counter reset, so the next update hides the line until both balls raise
            // LeaveDmgMode again. For example, with a limit of 2, the second hit hides it.
            currentHits++;
            if (currentHits >= hitsBeforeDestroy)
            {
                ball1Leaved = false;
                ball2Leaved = false;
                currentHits = 0;
            }
        }

        public void UpdateEnergylinePositions()
        {
            if (ball1Leaved && ball2Leaved && ball1.enabled && ball2.enabled && ball1.gameObject.activeInHierarchy && ball2.gameObject.activeInHierarchy && ball1._dmgMode && ball2._dmgMode)
            {
                connection.gameObject.SetActive(true);
                // InitLine gets the midpoint, the vector from ball2 to ball1 and the distance
                // between the two balls.
                Vector2 mid = (ball1.transform.position + ball2.transform.position) / 2f;
                Vector2 direction = (ball1.transform.position - ball2.transform.position);
                float distance = Vector2.Distance((ball1.transform.position), (ball2.transform.position));
                connection.InitLine(mid, direction, distance);
            }
            else
            {
                connection.gameObject.SetActive(false);
                // Hiding the line also resets its hit count.
                currentHits = 0;
            }
        }

        public bool IsConnected(Ball ball1, Ball ball2)
        {
            // Matches the pair in either order.
            if ((this.ball1 == ball1 && this.ball2 == ball2) || (this.ball1 == ball2 && this.ball2 == ball1))
            {
                return true;
            }
            return false;
        }
    }

    private bool IsConnection(Ball ball1, Ball ball2)
    {
        foreach (var connection in connections)
        {
            if (connection.IsConnected(ball1, ball2))
            {
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        HandleConnection();
    }

    private void HandleConnection()
    {
        foreach (var conn in connections)
        {
            conn.UpdateEnergylinePositions();
        }
    }
}
