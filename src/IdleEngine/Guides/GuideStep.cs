/*
 * Base step for a guide whose Construct, Teardown and Validate hooks all return false until a
 * subclass overrides them.
 */
using UnityEngine;

namespace IdleEngine.Guides
{
	public class GuideStep {

		public GuideStep()
		{
		}

		public virtual bool Construct()
		{
			return false;
		}

		public virtual bool Teardown()
		{
			return false;
		}

		public virtual bool Validate()
		{
			return false;
		}
	}
}
