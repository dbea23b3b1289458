using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Game.Tests
{
	public class DataTests
	{
		public DataTests() { World.Load(); }

		[Fact]
		public void EveryDataFileLoadsTheMinimalWorld()
		{
			Assert.True(ItemDefinition.repo.ContainsKey(254));
			Assert.True(ItemDefinition.repo.ContainsKey(GlobalSettings.camp.rationItemid));
			Assert.True(CharacterClass.repo.ContainsKey("viking"));
			Assert.True(CharacterClass.repo["magician"].candomagic);
			Assert.Equal(2, NPCDefinition.repo.Count);
			Assert.StartsWith("camp", GlobalFight.getRandomFight("camp").name);
			Assert.True(GlobalFight.repo.ContainsKey("route_ambush"));
			Assert.Equal(3, TraderData.market.Count);
			Assert.NotEmpty(WonderDefinition.repo);
			Assert.NotEmpty(BuildingEvent.repo["thorwal"]);
			Assert.Equal(33, SkillDefinition.skills.Count);
			Assert.True(SkillDefinition.magicskills.ContainsKey("foramen"));
			Assert.Equal(DurableEffectBase.Type.poison, DurableEffect.repo["spinnengift"].type);
			Assert.NotEmpty(QuestDefinition.quest);
			Assert.Equal(RouteType.land, TravelRoute.repo["thorwal-prem"].type);
			Assert.Equal(RouteType.sea, TravelRoute.repo["thorwal-prem-sea"].type);
			Assert.Equal("unbekannter_text", CraftyLocalization.Loca("unbekannter_text"));
		}
	}
}
