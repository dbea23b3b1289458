/*
 * A building that belongs to a temple. setTempleGod loads a flag material for templeGod from
 * Resources and puts it on every renderer in templeFlags. The tooltip names the temple after its
 * god.
 */
using UnityEngine;

public class Temple : BuildingData {
	
	public MeshRenderer[] templeFlags;
	public PRIVIVAN.GodChoice templeGod;

    public void setTempleGod()
    {
        // GetName returns null for a value that is not a defined member, so such a value takes the
        // else branch and is reset to Rahja.
        string godName = System.Enum.GetName(typeof(PRIVIVAN.GodChoice), (int)templeGod);
        string materialName;
        if (!string.IsNullOrEmpty(godName))
        {
            // Firun and Ifirn share one flag material; every other god uses its lowercased enum
            // name.
            if (templeGod == PRIVIVAN.GodChoice.Firun || templeGod == PRIVIVAN.GodChoice.Ifirn)
            {
                materialName = "godflag/fahne_firun_ifirn";
            }
            else
            {
                materialName = "godflag/fahne_" + godName.ToLower();
            }
        }
        else
        {
            //default is rahja
            materialName = "godflag/fahne_rahja";
            templeGod = PRIVIVAN.GodChoice.Rahja;
        }
        Material mat = (Material)Resources.Load(materialName, typeof(Material));
        if (mat != null)
        {
            foreach (MeshRenderer mr in templeFlags)
            {
                mr.material = mat;
            }
        }
        else
        {
            // If the material is not found, the flags keep whatever material they already had.
            Debug.LogWarning(string.Format("Material {0} for God ID {1} not found!", materialName, (int)templeGod));
        }
    }
	
	protected override string getTooltip ()
	{
		CraftyLocalization loc = CraftyLocalization.instance;
		// The god's label is looked up under "text_" followed by the numeric enum value.
		return loc.Get("text_bldtype_temple", loc.Get("text_"+(int)templeGod));
	}
}
