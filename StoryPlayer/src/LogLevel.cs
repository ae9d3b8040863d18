/*
 * Log severity levels, ordered from Debug up to Exception.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
		Exception
	}
}
