#if UNITY_5_3 || UNITY_5_3_OR_NEWER
using System;
using System.IO;
using System.Collections;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    public bool Multiselect = false;
    public Text output = null;

	public string Title = string.Empty;
	public string FileName = string.Empty;
	public string Directory = string.Empty;
	public string Extension = string.Empty;


    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    private void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel(Title, Directory, Extension, Multiselect);
        if (paths.Length > 0)
        {
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.text = loader.text;
    }
}
#endif
