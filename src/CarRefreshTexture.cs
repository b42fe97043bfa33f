/*
 * Keeps each registered car renderer's main texture in one static table shared by all instances,
 * and puts it back on the material when the app resumes in single-player mode.
 */
using UnityEngine;
using System.Collections.Generic;
public class CarRefreshTexture : MonoBehaviour 
{
    static Dictionary<int, Texture> _blurTex;
    int ID;

    public void Setup()
    {
        if (_blurTex == null)
        {
            _blurTex = new Dictionary<int, Texture>();
        }
        // OnDestroy nulls entries but never removes them, so Count keeps growing and each new ID
        // is unused.
        ID = _blurTex.Count;
        _blurTex.Add(ID, renderer.material.mainTexture);
    }

    void OnDestroy()
    {
        _blurTex[ID] = null;
    }
	
    void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            if (PlatformProxy.IsMode(Mode.SinglePlayer))
            {
                renderer.material.mainTexture = _blurTex[ID];
            }
        }
    }

}
