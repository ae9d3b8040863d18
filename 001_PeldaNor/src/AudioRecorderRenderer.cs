/*
 * Empty MonoBehaviour with an empty constructor and empty Start and Update methods.
 */
using Flux;
using PeldaNor;
using UnityEngine;

public class AudioRecorderRenderer : MonoBehaviour
{
	public AudioRecorderRenderer()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
