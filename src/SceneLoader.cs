/*
 * Loads the named scene as soon as this component is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public string SceneName;
    private void OnEnable()
    {
        SceneManager.LoadScene(SceneName);   
    }
}
