/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using TMPro;
using UnityEngine;

namespace PeglinLocalization
{
	public class GlobalLocalizationParams : MonoBehaviour
	{
	}
}
