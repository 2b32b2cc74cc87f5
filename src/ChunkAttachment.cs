/*
 * Keeps an object placed relative to the spawner object of a level chunk. UpdateTarget picks the
 * spawner whose chunk spans the object's x position, UpdateOffset stores the 2D offset to that
 * spawner, and UpdatePosition later reapplies that offset while keeping the object's own z.
 * UpdateOffset must have run before UpdatePosition gives a meaningful result; without a target,
 * both leave the object alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChunkAttachment : MonoBehaviour
{
    [SerializeField]
    public GameObject Target;

    [SerializeField]
    private Vector2 offsetToChunk;

    public void UpdateOffset()
    {
        UpdateTarget();
        if(Target == null)
        {
            return;
        }

        // A Vector3 difference is assigned to a Vector2 field, so only x and y are kept.
        offsetToChunk = transform.position - Target.transform.position;
    }

    public void UpdatePosition()
    {
        if(Target == null)
        {
            return;
        }

        float z = transform.position.z;
        Vector3 position = Target.transform.position + new Vector3(offsetToChunk.x, offsetToChunk.y);
        position.z = z;
        transform.position = position;
    }

    public void UpdateTarget()
    {
        LevelChunkSection chunkSection = null;
        Level level = GetComponentInParent<Level>();
        if(level == null)
        {
            SurvivalPart section = GetComponentInParent<SurvivalPart>();
            if(section == null)
            {
                return;
            }
            chunkSection = section.MainSection;
        }
        else
        {
            chunkSection = level.MainSection;
        }

        if(chunkSection == null)
        {
            return;
        }

        List<LevelChunk> chunks = GameObjectHelper.GetComponentsInChildrenAsList<LevelChunk>(chunkSection);

        // Walks backwards so RemoveAt does not skip the element after a removed one; chunks under
        // spawnpoint or finish spawners are dropped, so they are never picked.
        for(int i = chunks.Count - 1; i >= 0; i--)
        {
            LevelChunk chunk = chunks[i];
            LevelChunkSpawner spawner = chunk.GetComponentInParent<LevelChunkSpawner>();
            if(spawner.IsPartOfSpawnpoint || spawner.IsPartOfFinish)
            {
                chunks.RemoveAt(i);
            }
        }

        LevelChunk selectedChunk = null;

        for (int i = 0; i < chunks.Count; i++)
        {
            LevelChunk chunk = chunks[i];
            // The first listed chunk also takes positions left of its left anchor, and the last
            // takes positions right of its right anchor; otherwise the span is half-open, so with
            // spans 0–10 and 10–20 an x of 10 selects the second chunk.
            bool leftCase = i == 0 && transform.position.x < chunk.AnchorLeft.x;
            bool rightCase = i == chunks.Count - 1 && transform.position.x > chunk.AnchorRight.x;
            bool middleCase = transform.position.x >= chunk.AnchorLeft.x && transform.position.x < chunk.AnchorRight.x;

            if (leftCase || rightCase || middleCase)
            {
                selectedChunk = chunk;
                break;
            }
        }

        // No match, including an empty list, leaves the previous Target unchanged.
        if(selectedChunk == null)
        {
            return;
        }

        Target = selectedChunk.GetComponentInParent<LevelChunkSpawner>().gameObject;
    }
}
