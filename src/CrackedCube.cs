/*
 * Breaks apart a cube built from child rigidbodies. Each StartCrack call frees a larger share of
 * the pieces for a moment, flashes their emission white and fades it to black, then makes every
 * piece kinematic again. Open frees all pieces with a large explosion and disables an
 * AutoMoveAndRotate if one is attached. StartShake jitters the cube around the local position
 * recorded in Start. The Test and Ded inspector flags trigger a crack and an open from Update.
 */
using DigitalRuby.Tween;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrackedCube : MonoBehaviour
{
	private int Modifier = 10;
	Rigidbody[] rigidbodies;
	private int CurrentModifier;
	private Vector3 originalPosition;
	public float ShakeDuration;
	public float ShakeRange;
	public bool Test;
	public bool Ded;

	// Use this for initialization
	void Start()
	{
		rigidbodies = this.GetComponentsInChildren<Rigidbody>();
		originalPosition = this.transform.localPosition;
		CurrentModifier = rigidbodies.Length;

		// One tenth of the pieces, with a minimum of 1: 35 pieces give 3, and 5 pieces give 1.
		Modifier = Mathf.Max(1, rigidbodies.Length / 10);
	}

	// Update is called once per frame
	void Update()
	{
		if (Test)
		{
			Test = false;
			StartCrack();
		}

		if (Ded)
		{
			Ded = false;
			Open();
		}
	}

	public void Open()
	{
		for (int i = 0; i < rigidbodies.Length; i++)
		{
			rigidbodies[i].isKinematic = false;
			// The explosion is centred on the cube itself with a huge radius, so every piece is
			// pushed outward.
			rigidbodies[i].AddExplosionForce(99999, transform.position, 99999, 0f);

			// Renderer.material gives each piece its own material instance, so emission changes
			// affect only that piece.
			Material mat = rigidbodies[i].GetComponent<Renderer>().material;
			Color baseColor = mat.GetColor("_EmissionColor");
			TweenFactory.Tween(rigidbodies[i].name, baseColor, Color.white, .2f, TweenScaleFunctions.CubicEaseOut, t =>
			{
				Color tweenColor = t.CurrentValue;

				mat.SetColor("_EmissionColor", tweenColor);
			}, t =>
			{
				baseColor = mat.GetColor("_EmissionColor");
				TweenFactory.Tween(mat, baseColor, Color.black, 1f, TweenScaleFunctions.CubicEaseOut, task =>
				{
					Color tweenColor = task.CurrentValue;

					mat.SetColor("_EmissionColor", tweenColor);
				}, task =>
				{
				});

			});
		}

		UnityStandardAssets.Utility.AutoMoveAndRotate rotate = this.GetComponent<UnityStandardAssets.Utility.AutoMoveAndRotate>();

		if (rotate != null)
		{
			rotate.enabled = false;
		}
	}

	public void StartShake()
	{
		StartCoroutine(Shake(ShakeDuration));
	}

	public void StartCrack()
	{
		StartCoroutine(Crack());
	}

	private IEnumerator Crack()
	{
		// Each call lowers CurrentModifier by one step, so count grows: with 35 pieces and a step
		// of 3, the first call frees 3 pieces and the second frees 6.
		CurrentModifier -= Modifier;
		int count = rigidbodies.Length - CurrentModifier;
		// Once CurrentModifier falls below zero, count would exceed the array, so it is clamped to
		// the piece count.
		if (count > rigidbodies.Length)
		{
			count = rigidbodies.Length;
		}

		// Pieces are always taken from index 0, so pieces cracked earlier flash again on later
		// calls.
		for (int i = 0; i < count; i++)
		{
			rigidbodies[i].isKinematic = false;

			Material mat = rigidbodies[i].GetComponent<Renderer>().material;
			Color baseColor = mat.GetColor("_EmissionColor");
			TweenFactory.Tween(rigidbodies[i].name, baseColor, Color.white, .2f, TweenScaleFunctions.CubicEaseOut, t =>
			{
				Color tweenColor = t.CurrentValue;

				mat.SetColor("_EmissionColor", tweenColor);
			}, t =>
			{
				baseColor = mat.GetColor("_EmissionColor");
				TweenFactory.Tween(mat, baseColor, Color.black, .5f, TweenScaleFunctions.CubicEaseOut, task =>
				{
					Color tweenColor = task.CurrentValue;

					mat.SetColor("_EmissionColor", tweenColor);
				}, task =>
				{
				});

			});
		}

		// Pieces only move for about 0.01 seconds before all of them, cracked or not, are made
		// kinematic again.
		yield return new WaitForSeconds(.01f);
		for (int i = 0; i < rigidbodies.Length; i++)
		{
			rigidbodies[i].isKinematic = true;
		}
	}

	private IEnumerator Shake(float duration)
	{
		float elapsed = 0.0f;

		while (elapsed < duration)
		{

			elapsed += Time.deltaTime;

			// Each axis gets a random offset in the range −ShakeRange/2 to +ShakeRange/2.
			transform.localPosition = new Vector3
			(
				transform.localPosition.x + (UnityEngine.Random.value * ShakeRange - (ShakeRange / 2)),
				transform.localPosition.y + (UnityEngine.Random.value * ShakeRange - (ShakeRange / 2)),
				transform.localPosition.z + (UnityEngine.Random.value * ShakeRange - (ShakeRange / 2))
			);

			yield return new WaitForEndOfFrame();
			// The position is restored after every frame, so offsets never build up and the cube
			// ends at originalPosition.
			transform.localPosition = originalPosition;
		}
	}
}
