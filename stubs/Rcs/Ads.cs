// Stand-in for the Hatch SDK (Rcs): ads. No ad server can be reached, so every placement fails to load and nothing is shown.
using System;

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
			ReportFailed(placement);
		}

		public void AddPlacement(string placement, int x, int y, int width, int height)
		{
			ReportFailed(placement);
		}

		public void AddPlacementNormalized(string placement, float x, float y, float width, float height)
		{
			ReportFailed(placement);
		}

		/// <summary>Nothing was loaded, so nothing can be shown.</summary>
		public bool Show(string placement)
		{
			return false;
		}

		public void Hide(string placement)
		{
		}

		private void ReportFailed(string placement)
		{
			Application.Post(() =>
			{
				if (m_stateChanged != null)
				{
					m_stateChanged(placement, State.Failed);
				}
			});
		}
	}
}
