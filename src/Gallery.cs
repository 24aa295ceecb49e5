/*
 * OpenGallery restarts a coroutine that clears the old buttons, shows the loading text for a
 * frame, then reads the folder and places one button per file in a grid sized to the file count.
 * Each button keeps its file path and, for an environment, its loaded texture, which
 * OpenGalleryFile uses to choose between loading an environment and loading a design. CloseGallery
 * and OpenGalleryFile use the ui field that OpenGallery sets, so they run after it.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// Lists the saved designs (with their .png previews) or the environment images as buttons in the
// gallery panel of the UI in use; clicking one opens it (ButtonWithText calls OpenGalleryFile).
public class Gallery : MonoBehaviour
{
    public static Gallery inst;

    public string galleryFolder;
    public string envFolder;

    public Vector2 cellSize = new Vector2(240f, 135f);
    public float spacing = 10f;

    UI ui;

    void Awake()
    {
        inst = this;
        galleryFolder = Path.Combine(Application.dataPath, "Gallery");
        envFolder = Path.Combine(Application.dataPath, "Environments");
        // CreateDirectory leaves an existing folder alone, so the GetFiles calls below find the
        // folder even on a first run.
        Directory.CreateDirectory(galleryFolder);
        Directory.CreateDirectory(envFolder);
    }

    public void OpenGallery(bool isEnvironment)
    {
        // Stops a listing still running, so two listings never fill the content at once.
        StopAllCoroutines();
        ui = UI.inst;
        StartCoroutine(crOpenGallery(isEnvironment));
    }

    IEnumerator crOpenGallery(bool isEnvironment)
    {
        for (int i = ui.galContent.childCount - 1; i >= 0; i--)
        {
            Destroy(ui.galContent.GetChild(i).gameObject);
        }
        ui.galRootObject.SetActive(true);
        ui.galLoadingText.gameObject.SetActive(true);
        // One frame with the loading text before the files are read.
        yield return null;

        string[] files = isEnvironment ? Directory.GetFiles(envFolder) : Directory.GetFiles(galleryFolder, "*.evocad");
        System.Array.Sort(files);
        // E.g. content 1000 wide with 240 + 10 per cell gives 4 columns; a width under 250 still
        // gives 1, and 9 files then give (9 + 3) / 4 = 3 rows.
        int columns = Mathf.Max(1, (int)(ui.galContent.sizeDelta.x / (cellSize.x + spacing)));
        int rows = (files.Length + columns - 1) / columns;
        ui.galContent.sizeDelta = new Vector2(ui.galContent.sizeDelta.x, rows * (cellSize.y + spacing));
        Rect r = ui.galContent.rect;
        int count = 0;
        foreach (string file in files)
        {
            // A design shows its preview image if one was saved beside it.
            Texture2D tex = LoadTexture(isEnvironment ? file : Path.ChangeExtension(file, ".png"));
            if (isEnvironment && tex == null)
            {
                // A file that is not an image adds no button and takes no cell, as count does not
                // advance for it.
                continue;
            }
            // Buttons fill the content row by row from its top left corner.
            Vector2 pos = new Vector2(r.x + (count % columns + 0.5f) * (cellSize.x + spacing),
                r.y + r.height - (count / columns + 0.5f) * (cellSize.y + spacing));
            ButtonWithText b = AddButton(Path.GetFileNameWithoutExtension(file), pos, tex);
            b.openFilePath = file;
            // A design button keeps envTex null, which sends OpenGalleryFile to Save instead of
            // LoadEnv.
            b.envTex = isEnvironment ? tex : null;
            count++;
        }
        ui.galScrollBar.gameObject.SetActive(ui.galContent.sizeDelta.y > ui.galScrollBar.sizeDelta.y);
        ui.galLoadingText.gameObject.SetActive(false);
    }

    ButtonWithText AddButton(string title, Vector2 pos, Texture2D tex)
    {
        GameObject go = new GameObject(title, typeof(RectTransform));
        go.transform.SetParent(ui.galContent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = cellSize;
        rt.anchoredPosition = pos;
        ButtonWithText b = go.AddComponent<ButtonWithText>();
        b.image = go.AddComponent<Image>();
        if (tex != null)
        {
            b.image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        GameObject label = new GameObject("Label", typeof(RectTransform));
        label.transform.SetParent(go.transform, false);
        b.text = label.AddComponent<Text>();
        b.text.text = title;
        return b;
    }

    // Null when the file is missing or is not an image.
    static Texture2D LoadTexture(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        // The 2 by 2 size is only a start; LoadImage resizes the texture to the image it reads.
        Texture2D tex = new Texture2D(2, 2);
        tex.name = Path.GetFileNameWithoutExtension(path);
        return tex.LoadImage(File.ReadAllBytes(path)) ? tex : null;
    }

    public void OpenGalleryFile(ButtonWithText button)
    {
        // Closing first stops a listing still running before the chosen file loads.
        CloseGallery();
        if (button.envTex != null)
        {
            Global.inst.LoadEnv(button.envTex);
        }
        else
        {
            Save.inst.LoadFromFile(button.openFilePath);
        }
    }

    public void CloseGallery()
    {
        StopAllCoroutines();
        ui.galRootObject.SetActive(false);
    }
}
