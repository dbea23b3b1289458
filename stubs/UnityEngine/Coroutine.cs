// Stand-in for the engine's coroutine machinery: Coroutine and the yield instructions
// (YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate) and their scheduler.
// A routine runs to its first yield at once; then:
//   null, a number or anything else   -> resumed in the next frame, after Update
//   WaitForSeconds(t)                 -> resumed after Update once t seconds of game time have passed
//   WaitForFixedUpdate                -> resumed after the next FixedUpdate
//   WaitForEndOfFrame                 -> resumed at the end of this frame
//   an IEnumerator                    -> run as a nested coroutine; resumed as soon as that ends
//   a Coroutine                       -> resumed as soon as that ends
//   a WWW                             -> resumed in a later frame once it is done
// Coroutines end when their object is deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, FixedUpdate, EndOfFrame, Routine, WWW }

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal Wait wait;
		internal int frame;           // the frame of the last yield
		internal float until;         // WaitForSeconds: the game time to resume at
		internal WWW www;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner || !owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + (owner ? owner.name : "") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Step(c);
			return c;
		}

		// runs the routine to its next yield and notes what it waits for
		static void Step(Coroutine c)
		{
			if (c.done) return;
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (c.done) return;   // stopped from within
			if (!more) {
				Finish(c);
				return;
			}
			object y = c.routine.Current;
			c.frame = Time.frameCount;
			c.wait = Coroutine.Wait.Frame;
			if (y is WaitForSeconds ws) {
				c.wait = Coroutine.Wait.Seconds;
				c.until = Time.time + ws.seconds;
			} else if (y is WaitForFixedUpdate) {
				c.wait = Coroutine.Wait.FixedUpdate;
			} else if (y is WaitForEndOfFrame) {
				c.wait = Coroutine.Wait.EndOfFrame;
			} else if (y is WWW w) {
				c.wait = Coroutine.Wait.WWW;
				c.www = w;
			} else if (y is IEnumerator nested) {
				Coroutine child = Start(c.owner, nested, null);
				if (child != null && !child.done) {
					c.wait = Coroutine.Wait.Routine;
					child.waiters.Add(c);
				}
			} else if (y is Coroutine other && !other.done) {
				c.wait = Coroutine.Wait.Routine;
				other.waiters.Add(c);
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.done) Step(w);
			c.waiters.Clear();
		}

		// the loop resumes what waits for this point of the frame
		internal static void Resume(Coroutine.Wait point)
		{
			foreach (Coroutine c in running.ToArray()) {
				if (c.done || c.wait == Coroutine.Wait.Routine) continue;
				bool due;
				switch (c.wait) {
				case Coroutine.Wait.Frame: due = point == Coroutine.Wait.Frame && c.frame < Time.frameCount; break;
				case Coroutine.Wait.Seconds: due = point == Coroutine.Wait.Frame && c.frame < Time.frameCount && Time.time + 1E-4f >= c.until; break;
				case Coroutine.Wait.WWW: due = point == Coroutine.Wait.Frame && c.frame < Time.frameCount && c.www.isDone; break;
				case Coroutine.Wait.FixedUpdate: due = point == Coroutine.Wait.FixedUpdate && c.frame < Time.frameCount; break;
				default: due = point == Coroutine.Wait.EndOfFrame; break;
				}
				if (due) Step(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && which(c)) {
					c.done = true;
					running.Remove(c);
				}
		}
	}
}
