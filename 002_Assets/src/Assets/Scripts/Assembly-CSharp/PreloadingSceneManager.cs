/*
 * On start, creates GameManager's Steam instance, then asynchronously loads LoadingScene in place
 * of every open scene.
 */
using System;
using ModelShark;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreloadingSceneManager : MonoBehaviour
{
	private void Start()
	{
		GameManager.CreateSteamInstance();

		SceneManager.LoadSceneAsync("LoadingScene", LoadSceneMode.Single).allowSceneActivation = true;
	}
}
