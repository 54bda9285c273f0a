/*
 * Runs one session of the command. It first loads drawing data and license state into the user
 * settings and shows the settings dialog. It then asks for selections repeatedly until the prompt
 * is cancelled. Each selection is read in one transaction, turned into leaders by LeaderRecognizer
 * and LeaderBuilder, and appended to the current space; the source entities are erased if the
 * settings ask for that. It then prints how many leaders were converted and one line for each
 * reason texts were left unrecognized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using pelteTra.Enums;
using pelteTra.Model;
using pelteTra.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace pelteTra
{
	public partial class PluginStarter
	{
		private const string SettingsKeyword = "Settings";

		/// <summary>
		/// Loaded from the saved user settings under the plugin's name. The dialog works on a copy,
		/// and only an accepted copy replaces this.
		/// </summary>
		private UserSettings _settings = new UserSettingsService(ModPlusConnector.Instance.Name).Get<UserSettings>();

		public void Run()
		{
            FillMLeaderStyles();
			FillLayers();
			FillLicenseData();

			// Cancelling the first dialog ends the command before any selection is made.
			if (!ShowSettings())
				return;

			var doc = Application.DocumentManager.MdiActiveDocument;
			var ed = doc.Editor;

			// Loops until the selection prompt returns anything other than OK, for example when
			// Esc is pressed.
			while (true)
			{
				var options = new PromptSelectionOptions();
				var settingsKeyword = Language.GetCommonItem("settings");

				options.Keywords.Add(SettingsKeyword, settingsKeyword, settingsKeyword);

				var keyword = options.Keywords.GetDisplayString(true);

				options.MessageForAdding = "\n" + Language.GetItem("msg1") + keyword;
				options.MessageForRemoval = "\n" + Language.GetItem("msg2") + keyword;
				options.RejectObjectsOnLockedLayers = true;

				// Typing the keyword opens the dialog during the prompt. Its result is ignored
				// here, and an accepted dialog takes effect from the next conversion.
				options.KeywordInput += (_, e) =>
				{
					if (e.Input == SettingsKeyword)
					{
						ShowSettings();
					}
				};

				var selectionResult = ed.GetSelection(options, pelteTra.Utils.SelectionUtils.GetSelectionFilter());

				if (selectionResult.Status != PromptStatus.OK)
					return;

				ConvertSelection(selectionResult.Value.GetObjectIds());
            }
		}

		private void FillMLeaderStyles()
		{
			var db = Application.DocumentManager.MdiActiveDocument.Database;

			using (var tr = db.TransactionManager.StartTransaction())
			{
				var mLeaderStyleDictionary = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead);

				// Cleared first so the list holds only the styles in the current drawing.
				_settings.MLeaderStyleNames.Clear();

				foreach (DBDictionaryEntry entry in mLeaderStyleDictionary)
				{
					_settings.MLeaderStyleNames.Add(entry.Key);
				}

				// When no style name was saved, the drawing's current multileader style is
				// preselected.
				if (_settings.MLeaderStyleName is null)
				{
					_settings.MLeaderStyleName = ((MLeaderStyle)tr.GetObject(db.MLeaderstyle, OpenMode.ForRead)).Name;
				}

				tr.Commit();
			}
		}

		private void FillLicenseData()
		{
			if (ModPlusAPI.Registration.IsFunctionBought(ModPlusConnector.Instance))
				return;

			if (ModPlusAPI.Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var days))
			{
				_settings.IsVisibleTrialVersionMessage = true;
				_settings.TrialPeriodDaysLeft = days;
			}
			else
			{
				_settings.IsVisibleNoLicenseMessage = true;
			}
		}

		private bool ShowSettings()
		{
			// MemberwiseClone is shallow, so the copy shares the name collections, but edits to
			// the scalar options stay out of _settings until the dialog is accepted.
			var settings = _settings.Clone();
			var window = new SettingsWindow
			{
				DataContext = new SettingsContext(settings),
			};

			if (!Application.ShowModalWindow(Application.MainWindow.Handle, window).GetValueOrDefault())
				return false;

			_settings = settings;

			new UserSettingsService(ModPlusConnector.Instance.Name).Set(_settings);

			return true;
		}

		private void ConvertSelection(ObjectId[] ids)
		{
			var doc = Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;

			int convertedCount;
			List<UnrecognizedTextReason> unrecognizedCadHelperTextReasons;

			using (var tr = db.TransactionManager.StartTransaction())
			{
				// Opened for read; entities that will be erased are upgraded to write later.
				var entities = ids.Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();

				var recognizer = new LeaderRecognizer(_settings);

				var recognizedLeaders = recognizer.Recognize(entities, out var unrecognizedTexts);

				var mLeaderStyleId = GetMLeaderStyleId();
				var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

				foreach (var recognizedLeader in recognizedLeaders)
				{
					var leader = LeaderBuilder.Build(recognizedLeader, _settings, mLeaderStyleId);

					ms.AppendEntity(leader);
					tr.AddNewlyCreatedDBObject(leader, true);

					// With IsSourceDeleted off, the originals stay and only the new leaders are
					// added.
					if (!_settings.IsSourceDeleted)
						continue;

					// Entities that are already erased, for example by an earlier leader in this
					// loop, are skipped.
					foreach (var entity in recognizedLeader.ReplacedEntities.Where(e => !e.IsErased))
					{
						entity.UpgradeOpen();
						entity.Erase();
					}
				}
			
				convertedCount = recognizedLeaders.Count;
				unrecognizedCadHelperTextReasons = unrecognizedTexts.Select(t => t.Item2).ToList();
				tr.Commit();
			}

			doc.Editor.WriteMessage("\n{0}: {1}", Language.GetItem("msg3"), convertedCount);

			// Reasons are grouped and ordered by enum value, so three Empty texts and one NoLeader
			// text print two lines, with counts 3 and 1.
			foreach (var group in unrecognizedCadHelperTextReasons.GroupBy(r => r).OrderBy(g => g.Key))
			{
				doc.Editor.WriteMessage("\n{0}: {1}", GetUnrecognizedTextsMessage(group.Key), group.Count());
			}
		}

		private ObjectId GetMLeaderStyleId()
		{
			var db = Application.DocumentManager.MdiActiveDocument.Database;
			// Uses the transaction already open in ConvertSelection, so this must be called while
			// a transaction is active.
			var tr = db.TransactionManager.TopTransaction;
			var mLeaderStyleDictionary = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead);
			var name = _settings.MLeaderStyleName;

			// Falls back to the drawing's current style when the saved name is null or is no
			// longer in the dictionary.
			return name != null && mLeaderStyleDictionary.Contains(name) ? mLeaderStyleDictionary.GetAt(name) : db.MLeaderstyle;
		}

		private static string GetUnrecognizedTextsMessage(UnrecognizedTextReason reason)
		{
			switch (reason)
			{
				case UnrecognizedTextReason.Empty:
					return Language.GetItem("msg5");

				case UnrecognizedTextReason.NotInXyPlane:
					return Language.GetItem("msg6");

				case UnrecognizedTextReason.NoLeader:
					return Language.GetItem("msg4");

				default:
					throw new InvalidOperationException();
			}
		}
	}
}
