using System.IO;
using UnityEngine;
using UnityEngine.UI;

// The headset has no file dialog, so this keyboard names the file for saving, exporting, a
// screenshot or a photo. Its key buttons call TypeKey with their character, Backspace and Confirm.
public class VRKeyboard : MonoBehaviour
{
    public static VRKeyboard inst;

    public Text title;
    public new Text name;

    VRKeyboardMode mode;

    // Indexed by VRKeyboardMode, as the desktop file dialogs have them.
    static readonly string[] titles = { "", "Save File", "Export model", "Save Screenshot", "Save Photo" };
    static readonly string[] defaultNames = { "", "New model", "model", "Screenshot", "Photo" };
    static readonly string[] extensions = { "", ".evocad", ".obj", ".png", ".png" };

    void Awake()
    {
        inst = this;
        gameObject.SetActive(false);
    }

    public void OpenKeyboard(VRKeyboardMode _mode)
    {
        mode = _mode;
        title.text = titles[(int)mode];
        name.text = defaultNames[(int)mode];
        gameObject.SetActive(true);
    }

    public void CloseKeyboard()
    {
        mode = VRKeyboardMode.none;
        gameObject.SetActive(false);
    }

    public void TypeKey(string key)
    {
        name.text += key;
    }

    public void Backspace()
    {
        if (name.text.Length > 0)
        {
            name.text = name.text.Substring(0, name.text.Length - 1);
        }
    }

    // Designs go to the gallery folder (so they get a preview and show in the gallery), the rest
    // to the folder that holds the gallery.
    public void Confirm()
    {
        if (name.text == string.Empty)
        {
            return;
        }
        VRKeyboardMode m = mode;
        string folder = m == VRKeyboardMode.save ? Gallery.inst.galleryFolder : Path.GetDirectoryName(Gallery.inst.galleryFolder);
        string path = Path.Combine(folder, name.text + extensions[(int)m]);
        CloseKeyboard();
        switch (m)
        {
            case VRKeyboardMode.save:
                Global.inst.DoSaveToFile(path);
                break;
            case VRKeyboardMode.export:
                Global.inst.StartCoroutine(Global.inst.crExportOBJ(path));
                break;
            case VRKeyboardMode.screenshot:
                Global.inst.StartCoroutine(Global.inst.crSaveScreenshot(path));
                break;
            case VRKeyboardMode.photo:
                // 6000 px wide with the screen's aspect, as SavePhoto does.
                Global.inst.StartCoroutine(Global.inst.crTakePhoto(path, 6000, (int)(6000f * Screen.height / Screen.width)));
                break;
        }
    }
}
