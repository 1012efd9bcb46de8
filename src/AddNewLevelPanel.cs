using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for the width and height of a new custom level; only whole numbers above 0 are taken.
/// </summary>
public class AddNewLevelPanel : MonoBehaviour
{
    public InputField WidthInput;
    public InputField HeightInput;
    public Button OkBtn;
    public Button CancelBtn;

    void Awake()
    {
        OkBtn.onClick.AddListener(() =>
        {
            int width;
            int height;
            if (int.TryParse(WidthInput.text, out width) && int.TryParse(HeightInput.text, out height) && width > 0 && height > 0)
            {
                EditorItemScene.It.AddOneLevel(width, height);
                Close();
            }
        });
        CancelBtn.onClick.AddListener(Close);
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    void Close()
    {
        gameObject.SetActive(false);
    }
}
