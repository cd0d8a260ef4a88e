/*
 * Base class for boss attacks. Initialize wires an attack to the boss, player, backgrounds, gear,
 * other objects and camera, builds a weighted collection from the serialized attack entries, and
 * subscribes StopAllAttacks to the boss's death. Subclasses implement the prerequisite,
 * requirement and attack steps, store their coroutines, tween and spawned effects in the shared
 * fields, and call OnAttackFinished so the nextAttack callback runs. SelectNextAttack draws a
 * follow-up attack at random from the weighted collection. ResetAttack stops running work,
 * unsubscribes from the boss and destroys this object.
 */
using System;
using System.Collections.Generic;
using DigitalRuby.Tween;
using ObveRio.Creator;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Test
{
  public abstract class TestBossAttack : SGMonoBehaviour
  {
    [SerializeField]
    private List<WeightedBossAttack> attacksSet;

    protected TestKaizoBoss boss;
    protected Player player;
    protected List<SpriteAnimator> backgrounds;
    protected TestGearMaterialAnimator gear;
    protected List<GameObject> otherObjects;
    protected TestPixelPerfectCamera2D mainCamera;
    protected List<Coroutine> attackCoroutines;
    protected FloatTween currentTween;
    protected List<GameObject> attackEffects;
    /// <summary>
    /// Built in Initialize, so SelectNextAttack has nothing to draw from until Initialize has run.
    /// </summary>
    private WeightedCollection<TestBossAttack> weightedAttackCollection;

    public event Action onAttackFinished;

    public abstract bool AttackPrerequisites();
    public abstract void AttackRequirement();
    public abstract void DoAttack();

    public void Initialize(TestKaizoBoss boss, Player player, List<SpriteAnimator> backgrounds, TestGearMaterialAnimator gear, List<GameObject> otherObjects, Action nextAttack, TestPixelPerfectCamera2D mainCamera)
    {
      this.boss = boss;
      this.player = player;
      this.backgrounds = backgrounds;
      this.gear = gear;
      this.otherObjects = otherObjects;
      this.mainCamera = mainCamera;
      // Subscribed with +=, so calling Initialize twice on one instance runs nextAttack twice per
      // finished attack.
      onAttackFinished += nextAttack;
      weightedAttackCollection = new WeightedCollection<TestBossAttack>();
      attacksSet.ForEach(attack =>
      {
        weightedAttackCollection.AddElement(attack.Weight, attack.Element);
      });
      this.boss.onDeath += StopAllAttacks;
      attackCoroutines = new List<Coroutine>();
      attackEffects = new List<GameObject>();
    }

    public TestBossAttack SelectNextAttack()
    {
      return weightedAttackCollection.GetRandom();
    }

    protected void OnAttackFinished()
    {
      onAttackFinished();
    }

    protected void StopAllAttacks()
    {
      if (currentTween != null)
      {
        // DoNotModify leaves the values the tween last applied in place, and clearing the
        // reference makes a later call skip this step.
        currentTween.Stop(TweenStopBehavior.DoNotModify);
        currentTween = null;
      }
      foreach (Coroutine attackCoroutine in attackCoroutines)
      {
        // Entries may be null, so each one is checked before StopCoroutine.
        if (attackCoroutine != null)
        {
          StopCoroutine(attackCoroutine);
        }
      }

      foreach (GameObject attackEffect in attackEffects)
      {
        // Effects that Unity has already destroyed compare equal to null and are skipped.
        if (attackEffect != null)
        {
          Destroy(attackEffect);
        }
      }
    }

    public void RemoveEvents()
    {
      boss.onDeath -= StopAllAttacks;
    }

    public void ResetAttack()
    {
      // Running work is stopped before the death handler is removed, and the object itself is
      // destroyed last.
      StopAllAttacks();
      RemoveEvents();

      Destroy(gameObject);
    }
  }
}
