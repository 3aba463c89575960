/*
 * Model preview tool: each child of "Heroes" is hidden and listed by name in a dropdown, and
 * choosing an entry shows that model and lists its texture names. Arrow keys and space drive the
 * shown model's Animator parameters and re-apply its textures. Textures are reloaded from image
 * files under assets/textures when a file was written after the last check, both on model switch
 * and when the application regains focus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Linq;

public class Helper3D : MonoBehaviour
{
    /// <summary>
    /// _models, _modelsPropertys and _lastChecks are parallel lists indexed by model;
    /// _lastChecks[i][h] belongs to holder h of model i.
    /// </summary>
    private List<Animator> _models;
    private int _curentModel;

    private Vector2 _lastDirection = Vector2.down;

    /// <summary>
    /// Relative path, so File calls resolve it against the process working directory.
    /// </summary>
    private readonly string _subDirName = "assets/textures/";
    private List<List<PropertyBlockHolder>> _modelsPropertys;
    private List<List<DateTime>> _lastChecks;

    private Text UsingTextures;

    // Use this for initialization
    void Start()
    {
        Transform Heroes = GameObject.Find("Heroes").transform;
        _models = new List<Animator>(Heroes.childCount);
        List<string> _modelsNames = new List<string>(Heroes.childCount);
        _modelsPropertys = new List<List<PropertyBlockHolder>>(Heroes.childCount);
        _lastChecks = new List<List<DateTime>>(Heroes.childCount);
        for (int i = 0; i < Heroes.childCount; i++)
        {
            Transform model = Heroes.GetChild(i);
            // Each child must contain an Animator, since later calls index _models directly.
            _models.Add(Heroes.GetChild(i).GetComponentInChildren<Animator>());
            _modelsNames.Add(Heroes.GetChild(i).name);                
            _modelsPropertys.Add(new List<PropertyBlockHolder>(1));
            // Holders on inactive objects are included; PropertyBlockHolderOff holders are left
            // out.
            var holders = model.GetComponentsInChildren<PropertyBlockHolder>(true).Where(h => !(h is PropertyBlockHolderOff));
            _modelsPropertys[i].AddRange(holders);
            _lastChecks.Add(new List<DateTime>(1));
            for (int h = 0; h < _modelsPropertys[i].Count; h++)
            {
                // MinValue as the first timestamp makes the first check load any matching file
                // that exists.
                _lastChecks[i].Add(DateTime.MinValue);
            }
            // All models start hidden; ShowModel reveals one.
            _models[i].gameObject.SetActive(false);
        }

        UsingTextures = GameObject.Find("UsingTextures").GetComponentInChildren<Text>();


        Dropdown dropdown = GetComponentInChildren<Dropdown>();
        dropdown.AddOptions(_modelsNames);
        dropdown.onValueChanged.AddListener(ShowModel);
        dropdown.value = 0;
        // Called directly so model 0 is shown even if setting the value raises no change event.
        ShowModel(0);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
        {
            // Turns the facing by 90 degrees: from down (0,-1), the left key gives (-1,0) and the
            // right key gives (1,0).
            _lastDirection = NextDirection(Input.GetKeyUp(KeyCode.LeftArrow), _lastDirection);

            _models[_curentModel].SetFloat("DirectionX", _lastDirection.x);
            _models[_curentModel].SetFloat("DirectionY", _lastDirection.y);
        }

        if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            float speed = _models[_curentModel].GetFloat("Speed");
            // Toggles between s and 3 - s, e.g. 0 and 3, or 1 and 2.
            speed = 3 - speed;
            _models[_curentModel].SetFloat("Speed", speed);
        }

        if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            _models[_curentModel].SetTrigger("Next");
        }


        if (Input.GetKeyUp(KeyCode.Space))
        {
            _modelsPropertys[_curentModel].ForEach(p =>
            {
                // Assigning the same texture still runs the setter, which pushes the property
                // block to the renderers again.
                p.MainTex = p.MainTex;
            });
        }
    }

    private Vector2 NextDirection(bool toRight, Vector2 lastDirection)
    {
        // (x,y) to (y,-x) is a quarter turn; negating the result turns the other way.
        Vector2 rotateDirection = new Vector2(lastDirection.y, -lastDirection.x);
        return toRight ? rotateDirection : -rotateDirection;
    }

    private void ShowModel(int index)
    {

        // On the first call _curentModel is 0, so model 0 is hidden and shown again if index is 0.
        _models[_curentModel].gameObject.SetActive(false);
        _models[index].gameObject.SetActive(true);
        _curentModel = index;
        // Runs before the name list is built, so the names of reloaded textures are shown.
        CheckTextures();
        string usingTexturesStr = "";
        foreach (var p in _modelsPropertys[_curentModel])
        {
            usingTexturesStr += p.MainTex.name + "\r\n";
        }
        UsingTextures.text = usingTexturesStr;
        _models[index].Play("Idle");
    }

    private void CheckTextures()
    {
        // Guards focus events that arrive before Start has built the lists.
        if (_modelsPropertys == null)
        {
            return;
        }

        for (int i = 0; i < _modelsPropertys[_curentModel].Count; i++)
        {
            var holder = _modelsPropertys[_curentModel][i];

            CheckTexture(holder, _lastChecks[_curentModel][i]);
            // Stamped after the check, so the next check reloads only files written after this
            // moment.
            _lastChecks[_curentModel][i] = DateTime.Now;
        }
    }

    private void CheckTexture(PropertyBlockHolder holder, DateTime lastTime)
    {
        // The file is looked up by the texture's current name.
        Texture changedTexture = LoadNewTexture(holder.MainTex.name, lastTime);
        if (changedTexture)
        {
            holder.MainTex = changedTexture;
        }
    }

    private Texture LoadNewTexture(string fileName, DateTime lastCheck, float PixelsPerUnit = 100.0f, bool isMinimazed = false)
    {
        byte[] textureBytes;
        string fileDir = _subDirName + fileName;
        if (!File.Exists(fileDir + ".jpg") && !File.Exists(fileDir + ".png"))
        {
            return null;
        }

        // A .jpg is preferred when both a .jpg and a .png exist.
        fileDir += (File.Exists(fileDir + ".jpg")) ? ".jpg" : ".png";

        // An unchanged file returns null, so the holder keeps its current texture.
        if (File.GetLastWriteTime(fileDir) < lastCheck)
        {
            return null;
        }
        textureBytes = File.ReadAllBytes(fileDir);

        // The 4x4 size is only initial; LoadImage resizes the texture to the image. isMinimazed is
        // passed as the mipmap flag.
        Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, isMinimazed);
        tex.name = fileName;
        if (tex.LoadImage(textureBytes))
        {
            return tex;
        }
        return null;
    }

    /// <summary>
    /// Проверить во все файлы на доступность экземпляров
    /// </summary>
    /// <param name="hasFocus">в фокусе ли игра</param>
    void OnApplicationFocus(bool hasFocus)
    {
        // Edited texture files are picked up on returning to the game.
        if (hasFocus)
            CheckTextures();
    }
}
