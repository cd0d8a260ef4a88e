/*
 * Spawns ice blocks on a repeating timer while something is inside a trigger zone, and pushes each
 * new block along pushDirection scaled by pushForce. Initialize hooks the trigger's enter and exit
 * events to the active flag, builds a pool of particle effects and calls ResetState. When
 * spawnTimer expires, Update starts a coroutine that plays the Active animation, waits
 * preSpawnAnimationTime, instantiates the block picked by the optional override or by blockType,
 * and goes back to Idle after animationTime. While isSpawningBlock is set, pooled particles are
 * emitted every particleSpawnTime at random listed positions and go back to the pool when their
 * animation ends. ResetState destroys the spawned blocks, stops the coroutine and restarts the
 * interval.
 */
using System.Collections;
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestIceBlockSpawner : MonoBehaviour, IResettable
  {
    [SerializeField]
    private OnTrigger2DAction trigger;
    [SerializeField]
    private SpriteAnimator spawnerAnimator;
    [SerializeField]
    private Transform spawnPoint;
    [SerializeField]
    private float pushForce;
    [SerializeField]
    private Vector2 pushDirection;
    [SerializeField]
    private float spawnTime;
    [SerializeField]
    private BlockTypes blockType;

    [Header("OPTIONAL Block")]
    [SerializeField]
    private TestOptionalIceBlock optionalIceBlock;

    [Header("Block Types")]
    [SerializeField]
    private TestIceBlock BlockSize3x3Prefab;
    [SerializeField]
    private TestIceBlock BlockSize2x3Prefab;
    [SerializeField]
    private TestIceBlock BlockSize1x3Prefab;
    [SerializeField]
    private TestIceBlock BlockSize1x2Prefab;
    [SerializeField]
    private TestIceBlock BlockSize1x1Prefab;
    [SerializeField]
    private TestIceBlock BlockSize3x1Prefab;
    [SerializeField]
    private TestIceBlock BlockSize2x2Prefab;

    [Header("Animation")]
    [SerializeField]
    private float animationTime;
    [SerializeField]
    private float preSpawnAnimationTime;
    [SerializeField]
    private TestHitVisualEffect iceSpawnParticlesPrefab;
    [SerializeField]
    private int numberOfParticles;
    [SerializeField]
    private GameObject particlesPoolRoot;
    [SerializeField]
    private int poolCapacity;
    [SerializeField]
    private List<Transform> particlesPositions;
    [SerializeField]
    private float particleSpawnTime;

    /// <summary>
    /// Holds every block instantiated here, so that ResetState can destroy the ones still alive.
    /// </summary>
    private List<TestIceBlock> spawnedIceBlocks;

    private bool isActive;
    private float spawnTimer;
    private Gamelogic.Extensions.MonoBehaviourPool<TestHitVisualEffect> particleEffectsPool;
    private Coroutine spawnerCoroutine;
    private float particleSpawnTimer;

    /// <summary>
    /// True from the start of the Active animation until StopSpawnAnimation returns to Idle; while
    /// it is set, Update emits particles.
    /// </summary>
    private bool isSpawningBlock;

    private enum BlockTypes
    {
      Size3x3,
      Size2x3,
      Size1x3,
      Size1x2,
      Size1x1,
      Size3x1,
      Size2x2
    }

    public void ActivateState()
    {
    }

    public void SaveState()
    {
    }

    public void ResetState()
    {
      isActive = false;
      isSpawningBlock = false;

      foreach (TestIceBlock spawnedIceBlock in spawnedIceBlocks)
      {
        // Blocks already destroyed elsewhere compare equal to null and are skipped.
        if (spawnedIceBlock != null)
        {
          spawnedIceBlock.DestroyBlock();
        }
      }
      // Only the latest coroutine handle is kept, because IntantiateIceBlock replaces the
      // pre-spawn handle with the stop-animation one.
      if (spawnerCoroutine != null)
      {
        StopCoroutine(spawnerCoroutine);
      }

      // The interval restarts from now, so with spawnTime 3 and a reset at 10 s the first spawn
      // can come no earlier than 13 s.
      spawnTimer = Time.time + spawnTime;

      spawnerAnimator.Play("Idle");
    }

    public void Initialize()
    {
      trigger.OnTriggerEnter += ActivateSpawner;
      trigger.OnTriggerExit += DeactivateSpawner;

      spawnedIceBlocks = new List<TestIceBlock>();

      // When taken from the pool, an effect is activated, subscribes its end-of-animation return
      // and moves to the last sibling; when put back, it is only deactivated.
      particleEffectsPool = new Gamelogic.Extensions.MonoBehaviourPool<TestHitVisualEffect>(
        iceSpawnParticlesPrefab,
        particlesPoolRoot,
        poolCapacity,
        wakeUpEffect =>
        {
          wakeUpEffect.gameObject.SetActive(true);
          wakeUpEffect.OnAnimationEnd += ReturnParticleEffectToPool;
          wakeUpEffect.gameObject.transform.SetAsLastSibling();
        },
        sleepingEffect =>
        {
          sleepingEffect.gameObject.SetActive(false);
        });
      ResetState();
    }

    private void ReturnParticleEffectToPool(TestHitVisualEffect visualEffect)
    {
      // The handler is removed before release because the wake-up callback adds it again on the
      // next checkout, and removing it stops it from stacking.
      visualEffect.OnAnimationEnd -= ReturnParticleEffectToPool;
      visualEffect.gameObject.transform.SetAsLastSibling();
      particleEffectsPool.ReleaseObject(visualEffect);
    }

    public void SpawnParticle()
    {
      // When every pooled effect is in use, no particle is spawned on this tick.
      if (!particleEffectsPool.IsObjectAvailable)
      {
        return;
      }
      Transform particleStartPoint = particlesPositions.GetRandom();
      TestHitVisualEffect effect = particleEffectsPool.GetNewObject();
      effect.transform.position = particleStartPoint.position;
      int animationNumber = SGRandom.Range(1, 4);

      effect.StartAnimation("Particle" + animationNumber, 1f);
    }

    private void ActivateSpawner()
    {
      isActive = true;
    }

    private void DeactivateSpawner()
    {
      isActive = false;
    }

    private void Update()
    {
      if (!isActive)
      {
        return;
      }

      if (isSpawningBlock)
      {
        // While a block is spawning, frames before the next particle is due return here, so the
        // spawn-timer check below is reached only on frames that emit a particle or when no block
        // is spawning.
        if (!(particleSpawnTimer <= Time.time))
        {
          return;
        }
        particleSpawnTimer = Time.time + particleSpawnTime;
        SpawnParticle();
      }

      if (spawnTimer > Time.time)
      {
        return;
      }
      // The timer is rearmed when the animation starts, so spawnTime measures the gap between
      // animation starts rather than between block appearances.
      spawnTimer = Time.time + spawnTime;
      spawnerCoroutine = StartCoroutine(StartSpawnAnimation());
    }

    private IEnumerator StartSpawnAnimation()
    {
      spawnerAnimator.Play("Active");

      isSpawningBlock = true;

      yield return new WaitForSeconds(preSpawnAnimationTime);
      SelectIceBlock();
    }

    private void SelectIceBlock()
    {
      // When the optional override has UseValue set, it takes precedence over blockType.
      if (optionalIceBlock.UseValue)
      {
        IntantiateIceBlock(optionalIceBlock.Value);
        return;
      }
      switch (blockType)
      {
        case BlockTypes.Size3x3:
          IntantiateIceBlock(BlockSize3x3Prefab);
          break;
        case BlockTypes.Size2x3:
          IntantiateIceBlock(BlockSize2x3Prefab);
          break;
        case BlockTypes.Size1x3:
          IntantiateIceBlock(BlockSize1x3Prefab);
          break;
        case BlockTypes.Size1x2:
          IntantiateIceBlock(BlockSize1x2Prefab);
          break;
        case BlockTypes.Size1x1:
          IntantiateIceBlock(BlockSize1x1Prefab);
          break;
        case BlockTypes.Size3x1:
          IntantiateIceBlock(BlockSize3x1Prefab);
          break;
        case BlockTypes.Size2x2:
          IntantiateIceBlock(BlockSize2x2Prefab);
          break;
      }
    }

    private void IntantiateIceBlock(TestIceBlock iceBlock)
    {
      TestIceBlock block = Instantiate(iceBlock, spawnPoint.position, Quaternion.identity);
      // Initial force is direction times magnitude, so direction (1, 0) with pushForce 5 gives (5,
      // 0).
      block.Initialize(pushDirection * pushForce);
      spawnedIceBlocks.Add(block);
      spawnerCoroutine = StartCoroutine(StopSpawnAnimation());
    }

    private IEnumerator StopSpawnAnimation()
    {
      yield return new WaitForSeconds(animationTime);
      spawnerAnimator.Play("Idle");
      isSpawningBlock = false;
    }
  }
}
