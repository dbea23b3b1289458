/*
 * Swaps the temple flag texture for a god index. The index picks a Resources path from
 * godtexResname, and the loaded texture replaces flagmat's main texture; if loading returns null,
 * a warning is logged. Indices outside 0..13 throw before anything is loaded.
 */
using UnityEngine;
using Jurassic;
using Jurassic.Library;

public class TempleScene : InsideScene
{
    public static string[] godtexResname = new string[]  {
      "godflag/fahne_praios","godflag/fahne_rondra","godflag/fahne_efferd","godflag/fahne_travia",
      "godflag/fahne_boron","godflag/fahne_hesinde","godflag/fahne_firun_ifirn","godflag/fahne_tsa",
      "godflag/fahne_phex","godflag/fahne_peraine","godflag/fahne_ingerimm","godflag/fahne_rahja",
      "godflag/fahne_swafnir","godflag/fahne_firun_ifirn"
  };

    public Material flagmat;

    public void Start() {
    }

    public void setTempleType(int god)
    {
        Texture2D tex = Resources.Load(godtexResname[god], typeof(Texture2D)) as Texture2D;

        if (tex != null)
            flagmat.mainTexture = tex;
        else
            Debug.LogWarning("Failed to load godtex for god id " + god + ", " + godtexResname[god]);
    }
  
  

}
