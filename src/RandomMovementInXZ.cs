/*
 * Makes an object wander around its start position in the XZ plane. After a random wait it picks a
 * new target within radius, and Update moves toward it at speed, raising onMoved on each frame it
 * moves.
 */
using UnityEngine;
using UnityEngine.Events;

public class RandomMovementInXZ : MonoBehaviour
{
    public float radius;
    
    public float waitIntervalMin;
    public float waitIntervalMax;

    public float speed;

    Vector3 startPos;
    Vector3 targetPos;

    public UnityEvent onMoved;

    void Start()
    {
        startPos = transform.position;
        targetPos = startPos;
        WaitAndMove();
    }

    public async Awaitable WaitAndMove()
    {
        await Awaitable.WaitForSecondsAsync(Random.Range(waitIntervalMin, waitIntervalMax));

        // The scaled unit-circle point's x and y become world X and Z offsets from the start.
        targetPos = Random.insideUnitCircle * Random.Range(0f, radius);
        targetPos = startPos + new Vector3(targetPos.x, 0, targetPos.y);
        WaitAndMove();
    }

    void Update()
    {
        if (transform.position == targetPos) { return; }

        transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);

        onMoved.Invoke();
    }
}
