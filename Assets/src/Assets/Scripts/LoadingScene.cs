using UnityEngine;
using UnityEngine.SceneManagement;

// タイトルシーンへ戻る
public class LoadingScene : MonoBehaviour
{
    /// <summary>
    /// This is a build index, so reordering the scenes in the build settings changes which scene
    /// loads.
    /// </summary>
    private const int TITLE_SCENE = 0;

    public void LoadTitleScene()
    {
        SceneManager.LoadScene(TITLE_SCENE);
    }
}
