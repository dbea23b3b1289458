/*
 * Shows one skill in the character screen list: its name, its value and, for weapon skills above
 * 0, the atbonus/pabonus pair. In level-up mode it decides whether the level-up button shows,
 * using the level-up info and a ruleset chosen by skill kind, and it colours the line by the
 * skill's attempts. Hovering or clicking sends the skill to the character screen's detail panel.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

public class OneListingLine : MonoBehaviour
{
	public UILabel caption;
	public UILabel val;
	public UIImageButton btLevelup;
	public CraftyScroll slc;
	public UILabel atpa;
	public Color LUsuccess = new Color(0f, 1f, 0f);
	public Color LUtried = new Color(0.8f, 0.8f, 0f);
	public Color standard = new Color(0.7333333f, 0.654902f, 0.5529412f);

	private PRIVIVAN.Model.Skill _skill;
	private PRIVIVAN.Model.PlayerCharacter.LUInfo nfo;
	private PRIVIVAN.Model.GlobalSettings.CharacterSettings.LevelupRuleset rules;

	private bool lumode;

	
	public bool levelupMode
	{
		set
		{
			this.lumode = value;
			if (this.lumode)
			{
				// Unlike setLevelupMode, this leaves rules as previously chosen.
				this.nfo = CharScreenLevelup.mInst.levelupinfo;
			}
			this.updateSkill();
		}
	}

	public void setLevelupMode(bool _lumode, bool isschool = false)
	{
		this.lumode = _lumode;
		if (this.lumode)
		{
			this.nfo = CharScreenLevelup.mInst.levelupinfo;
			// Requires a skill to be set. Spells use the spellschool or spell rules, skills whose
			// group is listed in skillharder use those rules, and all others use the plain skill
			// rules.
			if (this._skill.type.sktype == BaseType.magie)
			{
				if (isschool)
				{
					this.rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.spellschool;
				}
				else
				{
					this.rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.spell;
				}
			}
			else if (PRIVIVAN.Model.GlobalSettings.charset.levelup.skillharder.group.Contains(this._skill.type.groupid))
			{
				this.rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.skillharder;
			}
			else
			{
				this.rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.skill;
			}
		}
		this.updateSkill();
	}

	public PRIVIVAN.Model.Skill skill
	{
		get
		{
			return this._skill;
		}
		set
		{
			this._skill = value;
			this.updateSkill();
		}
	}

	
	public void updateSkill()
	{
		if (this._skill == null)
		{
			return;
		}
		this.caption.text = this._skill.type.getLoca();
		this.val.text = this._skill.val.ToString();
		if (this._skill.type.sktype == PRIVIVAN.Model.BaseType.waffe && this._skill.val > 0)
		{
			WeaponSkill wsk = this._skill as WeaponSkill;
			this.atpa.text = string.Format("{0}/{1}", wsk.atbonus, wsk.pabonus);
		}
		else
		{
			this.atpa.text = string.Empty;
		}
		Color col = this.standard;
		if (this.lumode)
		{
			this.val.transform.localPosition = new Vector3(204f, 0f, 0f);
			int ups = 0;
			if (this.nfo != null)
			{
				// Ups come from spellUps for spells and skillUps otherwise, and are 0 without
				// level-up info.
				ups = this.nfo.skillUps;
				if (this._skill.type.sktype == PRIVIVAN.Model.BaseType.magie)
				{
					ups = this.nfo.spellUps;
				}
			}
			if (this.nfo != null && this.nfo.tries.ContainsKey(this._skill.skillname))
			{
				int tri = this.nfo.tries[this._skill.skillname];
				int inc = (!this.nfo.incs.ContainsKey(this._skill.skillname)) ? 0 : this.nfo.incs[this._skill.skillname];
				// For a skill already tried, the button needs tries and increases both under the
				// ruleset limits and ups left. With limits of 3 tries and 1 increase, 2 failed
				// tries and 5 ups keep the button shown with a yellow line; one success hides it
				// and turns the line green.
				this.btLevelup.gameObject.SetActive(tri < this.rules.tries && inc < this.rules.incs && ups > 0);
				col = ((inc <= 0) ? this.LUtried : this.LUsuccess);
			}
			else
			{
				this.btLevelup.gameObject.SetActive(ups > 0);
			}
		}
		else
		{
			this.val.transform.localPosition = new Vector3(230f, 0f, 0f);
			this.btLevelup.gameObject.SetActive(false);
		}
		this.atpa.color = col;
		this.caption.color = col;
		this.val.color = col;
	}

	
	public void OnScroll(float delta)
	{
		this.slc.OnScroll(delta);
	}

	
	public void OnTooltip(bool isIn)
	{
		if (isIn)
		{
			// Hover entry and click both select the skill in the character screen, with spells
			// going to the spells panel.
			if (this._skill.type.sktype == PRIVIVAN.Model.BaseType.magie)
			{
				CharacterScreen.mInst.spells.setCurrentSpell(this._skill as MagicSkill);
			}
			else
			{
				CharacterScreen.mInst.skills.setCurrentSkill(this._skill);
			}
		}
	}

	
	public void OnClick()
	{
		if (this._skill.type.sktype == PRIVIVAN.Model.BaseType.magie)
		{
			CharacterScreen.mInst.spells.setCurrentSpell(this._skill as MagicSkill);
		}
		else
		{
			CharacterScreen.mInst.skills.setCurrentSkill(this._skill);
		}
	}

	
	public void doLevelup()
	{
		CharScreenLevelup.mInst.enhance(this);
	}
}
