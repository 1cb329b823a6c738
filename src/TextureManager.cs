/*
 * Puts images from URLs onto materials or renderers and picks where to keep them by build flags.
 * When Property.release is true and Property.isWebPlayer is false, raw bytes are read from and
 * written to a file cache through ImageCache. Otherwise decoded textures live in the in-memory
 * table keyed by URL. PreLoad fills the same store without assigning anything, Load and load
 * dispatch to the file or memory variant, and each apply step runs at once on a hit or inside the
 * HTTP success callback on a miss. The error callbacks are empty, so a failed download just leaves
 * the target unchanged.
 */
using UnityEngine;
using System.Collections;
using System;

public class TextureManager
{

    /// <summary>
    /// Keys are URL strings and values are Texture2D; it is used only in memory mode, and nothing
    /// here removes entries, so cached textures stay referenced for the instance's lifetime.
    /// </summary>
    public Hashtable cachedTexture = new Hashtable();

    /// <summary>
    /// Created eagerly when the class loads; the public constructor still allows other instances,
    /// each with its own separate cache.
    /// </summary>
    private static TextureManager m_Instance = new TextureManager();
    public static TextureManager Instance
    {
        get { return m_Instance; }
    }

    public TextureManager()
    {

    }
    public void PreLoad(string[] urls)
    {
        if (urls == null) { return; }
        if (Property.release && !Property.isWebPlayer)
        {
            //リリース
            for (int i = 0; i < urls.Length; i++)
            {
                string url = urls[i];
                // A file hit needs no work; only URLs missing from the file cache are requested.
                byte[] bytes = ImageCache.GetCachedDataFromURL(url);
                if (bytes == null)
                {
                    try
                    {
                        HTTP.Request(url,
                            null,
                            (float progress) =>
                            {
                            },
                            (WWW www, byte[] responceBytes) =>
                            {

                                // The file name comes from the URL, so a later
                                // GetCachedDataFromURL with the same URL finds these bytes.
                                ImageCache.write2CacheImage(ImageCache.URLToFileName(url), www.bytes);
                            },
                            (string ErrorMessage) =>
                            {
                            });
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                    }

                }
            }
        }
        else
        {
            //デバック
            for (int i = 0; i < urls.Length; i++)
            {
                string url = urls[i];
                // Hashtable returns null for an absent key, and the cast of null succeeds, so a
                // miss reaches the request below.
                Texture2D tex = (Texture2D)cachedTexture[url];
                if (tex == null)
                {
                    try
                    {
                        HTTP.Request(url,
                            null,
                            (float progress) =>
                            {
                            },
                            (WWW www, byte[] responceBytes) =>
                            {
                                tex = www.texture;
                                // The entry is set only when the success callback runs.
                                cachedTexture[url] = tex;
                            },
                            (string ErrorMessage) =>
                            {
                            });
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                    }
                }
            }
        }

    }
    public void Load(Material[] materials, string[] urls)
    {
        if (Property.release && !Property.isWebPlayer)
        {
            LoadCacheFile(materials, urls);
        }
        else
        {
            LoadCacheMemory(materials, urls);
        }
    }

    public void LoadCacheFile(Material[] materials, string[] urls)
    {
        if (materials == null) { return; }
        // urls is indexed by the material index, so it must be at least as long as materials; a
        // null URL leaves that material's texture unchanged.
        for (int i = 0; i < materials.Length; i++)
        {
            string url = urls[i];
            if (url == null) { continue; }
            // Declared inside the loop, so each callback captures its own material rather than the
            // last one.
            Material material = materials[i];
            byte[] bytes = ImageCache.GetCachedDataFromURL(url);
            if (bytes == null)
            {
                HTTP.Request(url, 
                    null,
                    (float progress) =>
                    {

                    },
                    (WWW www, byte[] responceBytes) =>
                    {
                        Texture2D tex = www.texture;
                        material.SetTexture("_MainTex", tex);

                        ImageCache.write2CacheImage(ImageCache.URLToFileName(url), www.bytes);

                    },
                    (string ErrorMessage) =>
                    {

                    });
            }
            else
            {
                //キャッシュ
                Texture2D tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                // LoadImage decodes PNG or JPG bytes and resizes the 0x0 placeholder to the
                // image's size.
                tex.LoadImage(bytes);
                material.SetTexture("_MainTex", tex);
            }

        }
    }

    public void LoadCacheMemory(Material[] materials, string[] urls)
    {
        for (int i = 0; i < materials.Length; i++)
        {
            string url = urls[i];
            if (url == null) { continue; }
            Material material = materials[i];

            // On a hit the texture is assigned at once; on a miss it is assigned and stored by the
            // callback.
            Texture2D tex = (Texture2D)cachedTexture[url];
            if (tex != null)
            {
                material.SetTexture("_MainTex", tex);
            }
            else
            {
                HTTP.Request(url,
                    null,
                    (float progress) =>
                    {

                    },
                    (WWW www, byte[] bytes) =>
                    {
                        tex = www.texture;
                        material.SetTexture("_MainTex", tex);
                        cachedTexture[url] = tex;


                    },
                    (string ErrorMessage) =>
                    {

                    });
            }

        }
    }

    /// <summary>
    /// Single-object variant; the callback runs after the texture is set, on both the hit and the
    /// miss path, and its int result is discarded.
    /// </summary>
    public void load(GameObject gameObject, string url, Func<int> callback = null)
    {
        if (Property.release && !Property.isWebPlayer)
        {
            loadCacheFile(gameObject, url, callback);
        }
        else
        {
            loadCacheMemory(gameObject, url, callback);
        }
    }

    public void loadCacheFile(GameObject gameObject, string url, Func<int> callback = null)
    {
        // A null object returns without running the callback.
        if (gameObject == null) { return; }
        byte[] bytes = ImageCache.GetCachedDataFromURL(url);
        if (bytes == null)
        {
            HTTP.Request(url, null,
                (float progress) =>
                {
                },
                (WWW www, byte[] responceBytes) =>
                {
                    Texture2D tex = www.texture;
                    // Unity reports destroyed objects as null, so this skips an object destroyed
                    // before the response arrived, while the callback and the cache write still
                    // run.
                    if (gameObject != null)
                    {
                        // Reading renderer.material gives this renderer its own material instance,
                        // so other objects sharing the material keep their texture.
                        gameObject.renderer.material.SetTexture("_MainTex", tex);
                    }
                    if (callback != null)
                    {
                        callback();
                    }

                    // The bytes are written to the file cache after the callback has run.
                    ImageCache.write2CacheImage(ImageCache.URLToFileName(url), www.bytes);
                    Debug.Log("Load from server :" + url + " file:" + ImageCache.URLToFileName(url));
                },
                (string ErrorMessage) =>
                {
                });
        }
        else
        {
            Debug.Log("Hit Image :" + url + " file:" + ImageCache.URLToFileName(url));
            Texture2D tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            tex.LoadImage(bytes);
            gameObject.renderer.material.SetTexture("_MainTex", tex);
            if (callback != null)
            {
                callback();
            }

        }
    }


    public void loadCacheMemory(GameObject gameObject, string url, Func<int> callback = null)
    {

        // Unlike the file variant, there is no early return for a null object; each use checks it,
        // so the callback still runs on a hit.
        Texture2D tex = (Texture2D)cachedTexture[url];
        if (tex != null)
        {
            if (gameObject != null)
            {
                gameObject.renderer.material.SetTexture("_MainTex", tex);
            }
            if (callback != null)
            {
                callback();
            }

        }
        else
        {
            // The downloaded texture is applied but not stored in cachedTexture here, so a later
            // call for the same URL requests it again unless PreLoad or LoadCacheMemory has cached
            // it.
            HTTP.Request(url, null,
                (float progress) =>
                {
                },
                (WWW www, byte[] bytes) =>
                {
                    tex = www.texture;
                    if (gameObject != null)
                    {
                        gameObject.renderer.material.SetTexture("_MainTex", tex);
                    }
                    if (callback != null)
                    {
                        callback();
                    }
                },
                (string ErrorMessage) =>
                {
                });
        }
    }

}
