/*
 * Static integer helpers: a base-2 log for single-bit flags and a modulo that never goes negative.
 */
using UnityEngine;

namespace DORTENOR.Helpers
{
	public class Helpers
	{
		public static int GetIndexFromBitmaskedArray( int input )
		{
			return (int)Mathf.Log(input, 2f);
		}

		public static int mod(int k, int n) 
		{
			int r = k % n;
			return r < 0 ? r + n : r;
		}
	}
}
