#if UNITY_5_3 || UNITY_5_3_OR_NEWER
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    private byte[] _textureBytes;

	public string Title = string.Empty;
	public string Directory = string.Empty;
	public string FileName = string.Empty;
	public string Extension = string.Empty;

    void Awake()
    {
        int width = 100;
        int height = 100;
        Texture2D tempTexture = new Texture2D(width, height, TextureFormat.RGB24, false);

        // Generate some color values to save
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tempTexture.SetPixel(x, y, Color.red);
            }
        }
        tempTexture.Apply();

        // Encode texture into PNG bytes
        _textureBytes = tempTexture.EncodeToPNG();
        Destroy(tempTexture);
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        string path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
#endif
