/*
 * A key-value row stored through SimpleSQL, unique by Key, with an update value.
 */
using SimpleSQL;
using UnityEngine;

namespace PeldaNor
{
	public class Setting
	{
		[PrimaryKey]
		public string Key { get; set; }

		public string Value { get; set; }

		public long UpdatedDate { get; set; }
	}
}
