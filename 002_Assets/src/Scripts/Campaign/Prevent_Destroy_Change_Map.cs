/*
 * Declares a MonoBehaviour whose only member is an empty public constructor, so it adds no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DontChangeMaterialBasedOnType : MonoBehaviour
{
	public DontChangeMaterialBasedOnType()
	{
	}
}
