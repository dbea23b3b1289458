namespace PRIVIVAN.Model {
	/// <summary>
	/// How far the party is in one quest; step 0 means not started.
	/// </summary>
	public class QuestState {
		public int step { get; set; }

		public QuestState() {
			step = 0;
		}

		public QuestState(int s) {
			step = s;
		}
	}
}
