// Stand-in for the Hatch SDK (Rcs): ads. Unreachable, every placement fails to load and nothing is shown. Reachable, a
// placement whose name is a file of the service (the news feed, "NewsFeed.xp": one item a line) loads, and while shown
// its lines are listed by "show"; every other placement fails to load.
using System;
using System.IO;
using System.Text;

namespace Rcs
{
	public class Ads
	{
		public enum State { Ready, Shown, Closed, Failed }
		public enum RewardResult { RewardConfirmed }

		private IdentitySessionBase m_identity;
		private Action<string, State> m_stateChanged;
		private Action<string, RewardResult, string> m_rewardResult;
		private Action<string, float, float> m_sizeChanged;
		private Action<string, string> m_actionInvoked;
		private string m_shown;

		public Ads(IdentitySessionBase identity)
		{
			m_identity = identity;
		}

		public void StartSession()
		{
		}

		public void SetStateChangedHandler(Action<string, State> handler)
		{
			m_stateChanged = handler;
		}

		public void SetRewardResultHandler(Action<string, RewardResult, string> handler)
		{
			m_rewardResult = handler;
		}

		public void SetSizeChangedHandler(Action<string, float, float> handler)
		{
			m_sizeChanged = handler;
		}

		public void SetActionInvokedHandler(Action<string, string> handler)
		{
			m_actionInvoked = handler;
		}

		public void AddPlacement(string placement)
		{
			ReportLoad(placement);
		}

		public void AddPlacement(string placement, int x, int y, int width, int height)
		{
			ReportLoad(placement);
		}

		public void AddPlacementNormalized(string placement, float x, float y, float width, float height)
		{
			ReportLoad(placement);
		}

		/// <summary>Shows a loaded placement; false when it didn't load.</summary>
		public bool Show(string placement)
		{
			if (!Loaded(placement))
			{
				return false;
			}
			if (m_shown == null)
			{
				UnityEngine.EngineHost.ShowHandler += ListShown;
			}
			m_shown = placement;
			return true;
		}

		public void Hide(string placement)
		{
			if (m_shown != null && m_shown == placement)
			{
				UnityEngine.EngineHost.ShowHandler -= ListShown;
				m_shown = null;
			}
		}

		private bool Loaded(string placement)
		{
			return Application.Reachable && Application.ServerFile(placement) != null;
		}

		/// <summary>The lines of the shown placement's file, under the screen's views.</summary>
		private void ListShown(StringBuilder sb)
		{
			string path = Application.ServerFile(m_shown);
			if (path != null)
			{
				foreach (string line in File.ReadAllLines(path))
				{
					sb.Append(m_shown).Append(": ").Append(line).Append('\n');
				}
			}
		}

		private void ReportLoad(string placement)
		{
			State state = Loaded(placement) ? State.Ready : State.Failed;
			Application.Post(() =>
			{
				if (m_stateChanged != null)
				{
					m_stateChanged(placement, state);
				}
			});
		}
	}
}
