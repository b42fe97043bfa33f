// Stand-in Unity player's part (host/): the CMS editor window's part, which is absent here. In the editor and not
// playing, its buttons fetch the content (with CMSConstants) and the config into Resources, or upload a new entry.
using System;
using System.Linq;
using UnityEngine;

public static class CmsEditorDriver
{
    // w: "cms fetch", "cms upload KEY VALUE".
    public static void Run(string[] w)
    {
        bool editor = Application.isEditor, playing = Application.isPlaying;
        Application.isEditor = true;
        Application.isPlaying = false;
        try
        {
            switch (w[1])
            {
                case "fetch":
                    CMSProxy.Instance.RefreshContentDuringRuntime();
                    CMSLoader.FetchConfigJSON();
                    Console.WriteLine("cms: fetched into " + Application.dataPath);
                    break;
                case "upload":
                    WWWForm form = new WWWForm();
                    form.AddField("key", w[2]);
                    form.AddField("value", string.Join(" ", w.Skip(3)));
                    Console.WriteLine("cms: upload " + (CMSLoader.SentNewEntryToServer(form) ? "taken" : "refused"));
                    break;
                default:
                    throw new ArgumentException("unknown cms command");
            }
        }
        finally
        {
            Application.isEditor = editor;
            Application.isPlaying = playing;
        }
    }
}
