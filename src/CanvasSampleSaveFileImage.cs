/*
 * Lets a button save a generated image. Awake fills a 100 by 100 texture with red, encodes it as
 * PNG bytes and keeps them in _textureBytes. OnClick writes those bytes to a path picked in a save
 * dialog.
 */
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;
    private byte[] _textureBytes;

    void Awake()
    {
        // Fake image texture
        int scale = 100;
        Texture2D outTexture = new Texture2D(scale, scale, TextureFormat.RGB24, false);
        for (int y = 0; y < scale; ++y)
            for (int x = 0; x < scale; ++x)
                outTexture.SetPixel(x, y, Color.red);
        outTexture.Apply();

        _textureBytes = outTexture.EncodeToPNG();
        // After encoding, only the bytes are needed, so the texture object is released here.
        Destroy(outTexture);
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    // Listen OnClick event
    // C#
    public void OnClick()
    {
        string path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        // A null or empty path skips the write.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
