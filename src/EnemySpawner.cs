/*
 * Spawns networked enemies at random points within spawnRadius on the horizontal plane around this
 * object. SpawnWave expands a wave into one prefab entry per unit. A coroutine then picks entries
 * at random without replacement, spawning one and waiting a random 0 to curSpawnDelay seconds
 * before the next. NetworkObject.Spawn has to run where Netcode allows spawning, normally the
 * server.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public float spawnRadius = 4f;

    public float spawnDelay = 3;
    [HideInInspector]
    public float curSpawnDelay;

    void Start()
    {
        curSpawnDelay = spawnDelay;
    }

    void Update()
    {
        
    }

    public void Spawn(GameObject x)
    {
        // The unit-circle point is mapped to x and z, so spawns spread over a flat disc at this
        // object's height.
        Vector2 circlePoint = Random.insideUnitCircle;
        Vector3 spawnOffset = 
            new Vector3(circlePoint.x, 0, circlePoint.y) * spawnRadius;

        GameObject clone = Instantiate(x, transform.position + spawnOffset, Quaternion.identity);
        clone.GetComponent<NetworkObject>().Spawn();

    }

    public void SpawnWave(GameManager.WaveContents wave)
    {
        StartCoroutine(SpawnWaveDelayed(wave));
    }

    private IEnumerator SpawnWaveDelayed(GameManager.WaveContents wave)
    {
        List<GameObject> enemiesToSpawn = new();

        for (int i = 0; i < wave.enemies.Count; i++)
        {
            for (int j = 0; j < wave.enemies[i].unitCount; j++)
            {
                enemiesToSpawn.Add(wave.enemies[i].enemyPrefab);
            }
        }

        while (enemiesToSpawn.Count > 0)
        {
            // Picking and removing a random entry shuffles the enemy types within the wave.
            int randomIndex = Random.Range(0, enemiesToSpawn.Count);
            Spawn(enemiesToSpawn[randomIndex]);

            enemiesToSpawn.RemoveAt(randomIndex);

            // Random.value is 0 to 1, so with curSpawnDelay 3 each gap is 0 to 3 s; the last spawn
            // also waits before the coroutine ends.
            yield return new WaitForSeconds(Random.value * curSpawnDelay);
        }
    }
}
