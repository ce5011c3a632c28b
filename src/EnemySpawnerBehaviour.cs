/*
 * An enemy spawner that can itself be damaged and destroyed. Each frame it spawns a copy of
 * EnemyPrefab when the first player is within DistanceThreshold, the spawn interval has passed and
 * fewer than MaximalAliveSpawns are alive. It counts live spawns by subscribing to each spawn's
 * Died and Respawned events. On death it drops those subscriptions, raises PreDied, destroys
 * itself and raises Died. Its respawn members do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnerBehaviour : MonoBehaviour, IDamageResolver
{
	public event EventHandler<TookDamageEventArgs> TookDamage;
	public event EventHandler<DiedEventArgs> PreDied;
	public event EventHandler<DiedEventArgs> Died;
	public event EventHandler<PositionEventArgs> Respawned;
	public event EventHandler<LivesCountChangedEventArg> LivesCountChanged;

	/// <summary>
	/// Caps healing in AddHealth, while GetMaxHealth reports InitialMaxHealth instead.
	/// </summary>
	private float mCurrentMaxHealth;
	[SerializeField]
	private float mCurrentHealth;
	private IDamageGiver mLastDamageGiver;
	private BlinkBehaviour mBlinker;
	private GameObject mTarget;

	/* The enemy prefab that will spawn. */
	[Tooltip("The enemy prefab that will spawn.")]
	public GameObject EnemyPrefab;
	/* The distance from the player from which this Spawner will spawn enemies. */
	[Tooltip("The distance from the player from which this Spawner will spawn enemies.")]
	public float DistanceThreshold = 15f;
	/* The maximal number of alive spawns.
	   When this number is reached, no more spawns will occur.
	   If one of the spawns dies, a new spawn will appear. */
	[Tooltip("The maximal number of alive spawns. When this number is reached, no more spawns will occur. If one of the spawns dies, a new spawn will appear.")]
	public int MaximalAliveSpawns = 10;
	public float InitialMaxHealth = 50f;
	
	[SerializeField]
	[HideInInspector]
	private float mRate = 1f;
	/// <summary>
	/// Negative infinity lets the first spawn happen on the first frame where the other conditions
	/// hold.
	/// </summary>
	private float mPrevSpawnTime = float.NegativeInfinity;
	/// <summary>
	/// Holds the IDamageResolver of each live spawn, stored as object so that Find can match an
	/// event's sender.
	/// </summary>
	private LinkedList<object> mAliveSpawns = new LinkedList<object>();
	
	public int CurrentlyAliveSpawns { get { return mAliveSpawns.Count; } }
	public float Rate { get { return mRate; } set { mRate = value; } }
	/// <summary>
	/// Gives the seconds between spawns. For example, Rate 2 gives 0.5 s; Rate 0 gives infinity,
	/// and Update also skips spawning outright when the rate is zero.
	/// </summary>
	public float InverseRate { get { return mRate == 0 ? Mathf.Infinity : 1f/mRate; } }
	
	public void Start()
	{
		// The target is always player 0, set up in Start before any Update reads it.
		this.mTarget = Manager<GameManager>.Instance.Players[0];
		this.mCurrentMaxHealth = InitialMaxHealth;
		this.mCurrentHealth = InitialMaxHealth;
		this.mBlinker = GetComponent<BlinkBehaviour>();
	}
	
	public void Update()
	{
		// All conditions must hold in the same frame. Distance is measured in 2D, so z is ignored.
		if (this.EnemyPrefab != null && this.mRate != 0 &&
			(Time.time - this.mPrevSpawnTime >= this.InverseRate) && 
			Vector2.Distance(transform.position, mTarget.transform.position) <= this.DistanceThreshold &&
			this.mAliveSpawns.Count < this.MaximalAliveSpawns)
		{
			// Timing restarts from the moment of this spawn, not from the previous scheduled time.
			this.mPrevSpawnTime = Time.time;
			GameObject copy = GameObject.Instantiate(this.EnemyPrefab, transform.position, Quaternion.identity);
			IDamageResolver copyResolver = copy.GetComponent<IDamageResolver>();
			this.mAliveSpawns.AddLast(copyResolver);
			copyResolver.Died += this.SpawnDiedHandler;
			copyResolver.Respawned += this.SpawnRespawnedHandler;
		}
	}

	/******************************************/
	// IDamageResolver implementation
	/******************************************/
	private void SpawnDiedHandler(object sender, PositionEventArgs e)
	{
		// The dead spawn leaves the list, so its slot in MaximalAliveSpawns can be refilled.
		LinkedListNode<object> node = this.mAliveSpawns.Find(sender);
		this.mAliveSpawns.Remove(node);
	}

	private void SpawnRespawnedHandler(object sender, PositionEventArgs e)
	{
		// A spawn that comes back counts toward the limit again.
		this.mAliveSpawns.AddLast(sender);
	}

	public float GetMaxHealth()
	{
		return InitialMaxHealth;
	}

	public float GetCurrentHealth()
	{
		return mCurrentHealth;
	}

	public void AddHealth(float amount)
	{
		// Healing is clamped to the maximum. For example, 45 + 10 with a maximum of 50 gives 50; a
		// negative amount lowers health without checking for death.
		this.mCurrentHealth = Mathf.Min(this.mCurrentMaxHealth, this.mCurrentHealth + amount);
	}

	public bool TakeDamageFrom(IDamageGiver damageGiver)
	{
		float preDamageHealth = this.mCurrentHealth;

		// The giver decides the amount from this spawner's position. TookDamage then reports
		// health both before and after.
		mCurrentHealth -= damageGiver.GetDamageBasedOnPosition(transform.position);
		mLastDamageGiver = damageGiver;

		if (this.mBlinker)
		{
			this.mBlinker.Blink(0.1f, Color.red);
		}

		if (this.TookDamage != null)
			this.TookDamage(this, new TookDamageEventArgs(gameObject, damageGiver, preDamageHealth, mCurrentHealth));
		if (mCurrentHealth <= 0)
		{
			Die();
		}

		// Damage is reported as accepted even when it is what caused death.
		return true;
	}

	public void Die()
	{
		// Unsubscribes first so that spawns dying later no longer call into this destroyed
		// spawner.
		this.DetachSpawnHandlers();
		// PreDied and Died share these args. Unity's Destroy takes effect at the end of the frame,
		// so Died listeners can still reach the object.
		DiedEventArgs deathEventArgs = new DiedEventArgs(gameObject, transform.position, mLastDamageGiver);
		
		// Death Handling.
		if (PreDied != null)
			PreDied(this, deathEventArgs);
		Destroy(gameObject);
		if (Died != null)
			Died(this, deathEventArgs);
	}

	private void DetachSpawnHandlers()
	{
		foreach (IDamageResolver resolver in this.mAliveSpawns)
		{
			resolver.Died -= this.SpawnDiedHandler;
			resolver.Respawned -= this.SpawnRespawnedHandler;
		}
	}

	/// <summary>
	/// A spawner never respawns, so this member and the respawn members below do nothing.
	/// </summary>
	public void Respawn()
	{
		//Do nothing
	}

	public bool addRespawnPosition(Vector3 position)
	{
		return false;
	}
	
	public void SetRespawn(RespawnBehaviour respawn)
	{
	}
	
	public RespawnBehaviour GetRespawn()
	{
		return null;
	}
	public void TakeDamageOverTime(DamageRoutines.DamageRoutine coroutine)
	{
		// The routine runs as a coroutine on this spawner and ends when the spawner is destroyed.
		StartCoroutine(coroutine(this));
	}
}
