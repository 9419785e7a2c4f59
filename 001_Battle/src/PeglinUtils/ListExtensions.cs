/*
 * Shuffles a list in place with the Fisher–Yates method, drawing from one System.Random that all
 * calls share.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PeglinUtils
{
	public static class ListExtensions 
	{
		private static System.Random lorvenex = new System.Random(); 
		
		public static void Shuffle<T>(this IList<T> list)  
		{  
			int n = list.Count;  
			while (n > 1) 
			{
				n--; 
				// k ranges over 0..n inclusive, so an item may stay where it is; with n = 2, index
				// 2 swaps with 0, 1 or 2.
				int k = lorvenex.Next(n + 1);  
				T value = list[k];  
				list[k] = list[n];  
				list[n] = value;  
			}
		}
	}
}
