/*
 * Runs a timing meter whose selector sweeps between -22 and 22 degrees while the player taps to
 * stop it on a target section. StartMeter resets the counts, puts the selector at one edge, places
 * the sections and runs a countdown that sets IsRunning. Update then turns the selector and feeds
 * taps to HitMeter. HitMeter scores each tap through SampleMeter, reports it to the hit delegate,
 * counts down finite attempts and calls SetupNextHit, which moves and resizes the sections and can
 * reverse the sweep.
 */
using System;
using System.Collections;
using DG.Tweening;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

using TC;
using ObjectRegistry = OBDALIA.ObjectRegistry;


	public class MultiHitMeter : MonoBehaviour
	{
		[Flags]
		public enum MeterValueComponent
		{
			None = 0,
			Base = 1 << 1,
			Position = 1 << 2,
			ActionCards = 1 << 3,
			Debuff = 1 << 4,
			All = Base | Position | ActionCards | Debuff
		}

		public MultiHitMeterSection NormalSection;
		public MultiHitMeterSection BonusSection;
		public Image Selector;
		public Image Background;

		public PlayType PlayType;

		public Color Offense2;
		public Color Offense3;
		public Color Defense;

		public float MinSeparation;
		public float MaxSeparation;

		public ShotCounter ShotCounter;

		public Transform HitEffectLocator;
		public MeterFanfare Fanfare;
		public MeterOverage Overage;

		public float BaseSpeed = 40f;

		public bool IsRunning { get; set; }

		public bool CanHit
		{
			get
			{
				// Blocks another hit for a quarter second after the last one.
				return Time.time - _lastHit > 0.25f;
			}
		}

		public int Attempts { get; private set; }
		public int Hits { get; private set; }
		public int Misses { get; private set; }
		public float LastHitRotation { get; private set; }

		public bool MissOnRebound { get; set; }
		public bool InputEnabled { get; set; }
		public float SpeedModifier { get; set; }

		public float NormalHitSize { get; set; }
		public float BonusHitSize { get; set; }
		public float HitSizeModifier { get; set; }

		private int _dir = 1;
		private float _lastHit;

		private Action<MeterHit, int> _hitDelegate;

		/// <summary>
		/// This is set by the parameterless StartMeter. While it holds, Attempts never decreases
		/// and the meter stops only through Hide or IsRunning.
		/// </summary>
		private bool _isInfinite;

		public void Init( PlayType type )
		{	
			ShotCounter.Init( 0 );
			this.PlayType = type;
			// Colours depend only on whether the play is defense. Sizes and positions are reset so
			// earlier hit modifiers don't carry over.
			Background.color = type == PlayType.Defense ? Offense2 : Color.black;
			NormalSection.SetColor( type != PlayType.Defense ? Defense : Color.black );
			BonusSection.SetColor( type != PlayType.Defense ? Color.black : Offense3 );
			HitSizeModifier = 1f;
			SpeedModifier = 1f;
			NormalSection.Position(Vector3.zero);
			BonusSection.Position(Vector3.zero);
			Selector.color = Color.white.ColorWithAlpha( 0 );
			_isInfinite = false;
		}

		public void SetHitDelegate(Action<MeterHit, int> hitDelegate)
		{
			_hitDelegate = hitDelegate;
		}

		public void SetHitSize( float normal, float bonus = 0 )
		{
			// The bonus size is halved. In defense the normal size is inverted because that
			// section marks the miss zone. For example, normal 0.3 and bonus 0.4 give
			// NormalHitSize 0.7 and BonusHitSize 0.2.
			BonusHitSize = bonus * .5f;

			if( PlayType == PlayType.Defense )
			{
				NormalHitSize = 1 - normal;
			}
			else
			{
				NormalHitSize = normal;
			}

			SizeSections();
		}

		public void CenterArrow()
		{
			Selector.transform.localEulerAngles = Vector3.zero;
		}

		public void StartMeter( Action<int> countdownDelegate = null )
		{
			_isInfinite = true;
			StartMeter( 0, countdownDelegate );
		}

		public void StartMeter( int attempts, Action<int> countdownDelegate = null )
		{
			// An attempts value of 0 keeps the current mode, so the infinite flag set by the
			// overload survives. A positive count switches to finite mode and refills the shot
			// counter.
			if( attempts > 0 )
			{
				ShotCounter.Init( attempts );
				_isInfinite = false;
			}

			Attempts = attempts;
			Hits = 0;
			Misses = 0;

			// The selector starts at the edge opposite its sweep: a _dir of 1 puts it at -22
			// degrees, heading toward 22.
			_dir = Random.value > .5f ? -1 : 1;
			Selector.transform.localEulerAngles = Vector3.forward * 22 * ( -_dir );

			SetupNextHit();

			Selector.DOColor( Color.white, .5f );

			StartCoroutine( StartMeterCo( countdownDelegate ) );
		}

		private IEnumerator StartMeterCo( Action<int> countdownDelegate = null )
		{
			WaitForSeconds wait = new WaitForSeconds( 1f );

			if( countdownDelegate == null )
			{
				yield return wait;
			}
			else
			{
				// Calls the delegate with 2, 1 and 0, one second apart, so IsRunning turns on
				// about three seconds later. A pause holds the countdown before each second
				// begins.
				for( int timeLeft = 2; timeLeft >= 0; timeLeft-- )
				{
					while( StateHandler.Instance.IsPaused )
					{
						yield return null;
					}

					yield return wait;
					countdownDelegate.Invoke( timeLeft );
				}
			}

			while( StateHandler.Instance.IsPaused )
			{
				yield return null;
			}

			IsRunning = true;
		}

		public void HitMeter( MeterHit hit = MeterHit.None )
		{
			_lastHit = Time.time;

			if( HitEffectLocator != null )
			{
				GameObject fx = ObjMgr.Instance.InstantiateFromResources( "Prefabs/VFX/FX_MeterSpark" );
				fx.transform.SetTransformData( new TransformData( HitEffectLocator ) );
			}

			if( hit == MeterHit.None )
			{
				hit = SampleMeter();
			}

			if( hit != MeterHit.Miss )
			{
				Hits++;

				if( PlayType == PlayType.Defense )
				{
					ObjectRegistry.Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.METERHIT2 );
				}
				else
				{
					ObjectRegistry.Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.METERSTOP );
					ObjectRegistry.Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.METERHIT2 );
				}
			}
			else
			{
				Misses++;
				ObjectRegistry.Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.METERMISS );
			}

			// A normal hit grows HitSizeModifier by 0.25, giving 1, 1.25, 1.5 and so on. Any other
			// result in defense resets it to 1. SizeSections applies the modifier to the bonus
			// size only for defense.
			if( hit == MeterHit.Normal )
			{
				HitSizeModifier += 0.25f;
			}
			else if( PlayType == PlayType.Defense )
			{
				HitSizeModifier = 1;
			}

			if( !_isInfinite )
			{
				Attempts--;
			}

			if( _hitDelegate != null )
			{
				_hitDelegate( hit, Attempts );
			}

			// For example, StartMeter(3) reports Attempts 2, 1 and 0 to the delegate, and the
			// third hit stops the meter instead of setting up a new target.
			if( !_isInfinite && Attempts <= 0 )
			{
				IsRunning = false;
			}
			else
			{
				SetupNextHit();
			}
		}

		public MeterHit SampleMeter()
		{
			LastHitRotation = Selector.transform.localEulerAngles.z;

			Vector3 rotation = Selector.transform.localEulerAngles;

			// In defense a bonus hit is checked first. A tap inside the normal section misses, and
			// a tap anywhere else counts as a normal hit. IsHit flashes any section it reports as
			// hit.
			if( PlayType == PlayType.Defense )
			{
				if( BonusSection.IsHit( rotation ) )
				{
					return BonusSection.IsEnabled() ? MeterHit.Bonus : MeterHit.Miss;
				}

				if( NormalSection.IsHit( rotation ) )
				{
					return MeterHit.Miss;
				}

				return NormalSection.IsEnabled() ? 
					MeterHit.Normal : MeterHit.Miss;
			}

			if( NormalSection.IsHit( rotation ) )
			{
				return NormalSection.IsEnabled() ? 
					MeterHit.Normal : MeterHit.Miss;
			}

			if( BonusSection.IsHit( rotation ) )
			{
				return BonusSection.IsEnabled() ? MeterHit.Bonus : MeterHit.Miss;
			}

			return MeterHit.Miss;
		}

		public YieldInstruction Hide(bool animate = true)
		{
			IsRunning = false;
			return GetComponent<CanvasGroupControl>().Hide(animate);
		}

		public YieldInstruction Show(bool animate = true)
		{
			return GetComponent<CanvasGroupControl>().Show(animate);
		}

		private void SetupNextHit()
		{
			PositionSections();
			SizeSections();
		}

		private void DisableMeter()
		{
			Background.DOColor( Color.black, .5f );
			NormalSection.SetColor( Color.black );
			BonusSection.SetColor( Color.black );
			Selector.DOColor( Color.white.ColorWithAlpha( 0 ), .5f );
		}

		private void SizeSections()
		{
			float bonusHitSize = BonusHitSize;

			if( PlayType == PlayType.Defense )
			{
				bonusHitSize *= HitSizeModifier;
			}

			NormalSection.SetSize( NormalHitSize );
			BonusSection.SetSize( bonusHitSize );
		}

		private void PositionSections()
		{
			float max = GetSelectorDistanceToEdge( -_dir );

			// If at least MinSeparation of room lies behind the selector, the sweep reverses and
			// the target goes that way; otherwise the target is placed ahead. For example, with
			// top 20 and the selector at 5 moving up, 25 degrees lie behind it. With MinSeparation
			// 10 and MaxSeparation 15, _dir becomes -1 and the target lands between -10 and -5.
			if( max >= MinSeparation )
			{
				_dir *= -1;
			}
			else
			{
				max = GetSelectorDistanceToEdge( _dir );
			}

			float separation = Mathf.Min( max, MaxSeparation );
			Vector3 offset = Vector3.forward * _dir * Random.Range( MinSeparation, separation );
			Vector3 bonusRotation = Selector.transform.localEulerAngles + offset;

			// In defense the normal miss zone stays centred at 0 and only the bonus section moves.
			// Otherwise only the normal section moves.
			if( PlayType == PlayType.Defense )
			{
				NormalSection.Position(Vector3.zero);
				BonusSection.Position( bonusRotation );
			}
			else
			{
				NormalSection.Position( bonusRotation ); 
			}
		}

		private float GetSelectorDistanceToEdge( float dir )
		{
			// The usable edge is 22 degrees minus the bonus section's half-width. DeltaAngle
			// handles the 0–360 wrap, so a selector reading 355 (that is, -5) is 15 degrees from
			// -20.
			float top = 22 - Mathf.Abs( BonusSection.RotationSizeOffset.z );
			float limit = dir * top;
			float distance = Mathf.DeltaAngle( limit, Selector.transform.localEulerAngles.z );

			return Mathf.Abs( distance );
		}

		protected void Start()
		{
			MissOnRebound = true;
			InputEnabled = true;
		}

		protected void Update()
		{
			if( !IsRunning || StateHandler.Instance.IsPaused )
			{
				return;
			}

			if( InputEnabled && CanHit && IsTouched() )
			{
				HitMeter();
			}
			else
			{
				// Turns BaseSpeed × SpeedModifier degrees per second, so 40 at 60 fps is about
				// 0.67 degrees a frame. A frame that registers a hit does not move the selector.
				Selector.transform.localEulerAngles += _dir * Vector3.forward * Time.deltaTime * BaseSpeed * SpeedModifier;

				float distance = Mathf.DeltaAngle( Selector.transform.localEulerAngles.z, 0 );
				float extra = Mathf.Abs( distance ) - 22;

				//target rotation of 22/-22; overflow correction
				if( extra > 0 )
				{
					// Pulls the selector back by the overshoot so it sits exactly at ±22. The
					// following rebound miss or SetupNextHit reaches PositionSections, which
					// reverses the sweep, unless that miss used the last attempt.
					Selector.transform.localEulerAngles += ( -_dir * Vector3.forward * extra );

					if( MissOnRebound )
					{
						HitMeter( MeterHit.Miss );
					}
					else
					{
						SetupNextHit();
					}
				}
			}
		}

		private bool IsTouched()
		{
			bool inputHit = false;
			// Presses inside an 80-pixel square at the top-left corner are ignored, since screen y
			// grows upward. On touch devices only the first touch's Began phase counts; elsewhere
			// only a primary mouse press this frame counts.
			Rect blackDot = new Rect( new Vector2( 0, Screen.height - 80 ), Vector2.one * 80 );

			if( Input.touchSupported )
			{
				if( Input.touchCount > 0 )
				{
					Touch touch = Input.GetTouch( 0 );

					if( touch.phase == TouchPhase.Began && !blackDot.Contains( touch.position ) )
					{
						inputHit = true;
					}
				}
			}
			else
			{
				if( Input.GetMouseButtonDown( 0 ) && !blackDot.Contains( Input.mousePosition ) )
				{
					inputHit = true;
				}
			}

			if( inputHit )
			{
				Debug.Log( Screen.height + " " + Input.mousePosition + " " + blackDot + " " + blackDot.Contains( Input.mousePosition ) );
			}

			return inputHit;
		}
	}
