namespace PRIVIVAN.Model {
	/// <summary>
	/// The pieces of the treasure map the party holds: nine real ones and one false piece.
	/// </summary>
	public class SchickmapState {
		public bool[] hasMappart;
		public bool hasFalsePiece;

		public SchickmapState() {
			hasMappart = new bool[9];
			hasFalsePiece = false;
		}

		public int gotPieces {
			get {
				int n = 0;
				foreach (bool b in hasMappart)
					if (b) n++;
				return n;
			}
		}

		/// <summary>
		/// True once the party holds any piece, the false one included.
		/// </summary>
		public bool started { get { return hasFalsePiece || gotPieces > 0; } }

		/// <summary>
		/// Gives one of the missing real pieces at random; with all nine held nothing changes.
		/// </summary>
		public void addRandomPiece() {
			int missing = hasMappart.Length - gotPieces;
			if (missing == 0)
				return;
			int pick = UnityEngine.Random.Range(0, missing);
			for (int i = 0; i < hasMappart.Length; i++) {
				if (hasMappart[i])
					continue;
				if (pick == 0) {
					hasMappart[i] = true;
					return;
				}
				pick--;
			}
		}

		public void setFalsePiece() {
			hasFalsePiece = true;
		}
	}
}
