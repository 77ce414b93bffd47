/*
 * Holds the settings for one tutorial popup: text, highlighted objects, arrow targets, anchor,
 * background and button options, and event callbacks keyed by string. The parameterless
 * constructor fills every string and collection, while the second sets the main fields and creates
 * only ArrowTargets.
 */
using System.Collections.Generic;
using TC;
using UnityEngine;

using Common.Extensions;
using UnityEngine.UI;


	public class TutorialViewData
	{
		public string Title;
		public Image TitleBarBg;
		public string Message;
		public List<GameObject> TargetObjects;
		public List<ArrowTarget> ArrowTargets;
		public TutorialAnchor Anchor;
		public bool ShowCloseButton;
		public bool HideBackground;
		public bool AllowClickThroughs;

		public float YOffset;
		/// <summary>
		/// Both constructors keep this at -1, since neither one assigns it.
		/// </summary>
		public float BackgroundAlpha = -1f;
		public float AnnouncerDelay;
		public Dictionary<string, List<Callback>> EventListenerMap;
		public bool HasOptionButtons;
		public string Option1Text = string.Empty;
		public string Option2Text = string.Empty;
		public bool PlayWhoosh = true;

		public enum TutorialAnchor
		{
			TOP,
			MIDDLE,
			BOTTOM
		}

		public TutorialViewData()
		{
			Title = string.Empty;
			Message = string.Empty;
			TargetObjects = new List<GameObject>();
			ArrowTargets = new List<ArrowTarget>();
			ShowCloseButton = true;
			HideBackground = false;
			AllowClickThroughs = false;
			YOffset = 0;
			EventListenerMap = new Dictionary<string, List<Callback>>();
			HasOptionButtons = false;
			Option1Text = string.Empty;
			Option2Text = string.Empty;
		}

		public TutorialViewData(
			string title,
			string message,
			List<GameObject> tutorialTargets,
			TutorialAnchor anchor,
			bool showCloseButton)
		{
			Title = title;
			Message = message;
			// Stores the caller's list itself, so later changes to that list show here. This
			// constructor leaves EventListenerMap null, and HideBackground, AllowClickThroughs and
			// HasOptionButtons stay false.
			TargetObjects = tutorialTargets;
			Anchor = anchor;
			ShowCloseButton = showCloseButton;
			ArrowTargets = new List<ArrowTarget>();
		}
	}
