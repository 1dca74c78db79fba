/*
 * Represents one installer feature as a node in a tree with a three-state check box.
 * CreateFeatures builds the tree recursively from the Feature table and sets the initial check
 * state from each feature's Level. Setting IsChecked pushes a definite value down to all
 * descendants and makes each ancestor recompute true, false or null (mixed) from its children.
 * GetDatabaseActions walks the tree and emits SQL updates for disabled features. ReloadData
 * re-reads the states from the database.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Deployment_Tool
{
	public sealed class FeatureViewModel : INotifyPropertyChanged
	{
		public const string WordFeatureName = "Accessory_Word";
		public const string ExcelFeatureName = "Accessory_Excel";
		public const string PowerPointFeatureName = "Accessory_PowerPoint";
		public const string OneNote2013FeatureName = "Accessory_OneNote2013";
		public const string KnowmiaFeatureName = "Accessory_Knowmia";
		public const string ScreenCastFeatureName = "Accessory_Screeencast";
		public const string OneDriveFeatureName = "Accessory_OneDrive";
		public const string GoogleDriveFeatureName = "Accessory_GoogleDrive";
		public const string SlackFeatureName = "Accessory_Slack";

		public string Name { get; }
		public string Feature { get; }
		public bool IsSnagitOfficeOutput { get; }
		public bool IsShareLinkOutput { get; }

		/// <summary>
		/// Replaced by CreateFeatures once this node's own children have been read.
		/// </summary>
		public List<FeatureViewModel> Children { get; private set; } = new List<FeatureViewModel>();

		public FeatureViewModel(string name, string feature)
		{
			Name = name;
			Feature = feature;
			IsShareLinkOutput = feature == ScreenCastFeatureName || feature == OneDriveFeatureName || feature == GoogleDriveFeatureName;
			IsSnagitOfficeOutput = feature == WordFeatureName || feature == ExcelFeatureName || feature == PowerPointFeatureName || feature == OneNote2013FeatureName;

			// These features get a trailing asterisk on their display name.
			if (feature == KnowmiaFeatureName || feature == ScreenCastFeatureName || feature == SlackFeatureName)
			{
				Name = Name + " *";
			}
		}

		private bool? _isChecked = false;

		/// <summary>
		/// Creates the list of features recursively
		/// </summary>
		public static List<FeatureViewModel> CreateFeatures(WindowsInstaller.Database database, FeatureViewModel parent = null)
		{		
			List<FeatureViewModel> features = new List<FeatureViewModel>();

			// Add the children recursively
			var viewFeatures = database.OpenView("SELECT Feature.Title, Feature.Feature, Feature.Level FROM Feature "
							+ "WHERE Feature.Display > 0 "
							+ "AND Feature.Feature_Parent = '" + (parent?.Feature) + "' "
							+ "ORDER BY Feature.Display");
			viewFeatures.Execute(null);

			var featureRecord = viewFeatures.Fetch();
			while (featureRecord != null)
			{
				
				features.Add(new FeatureViewModel(featureRecord[1], featureRecord[2])
				{
					_parent = parent,
					_isChecked = featureRecord.get_IntegerData(3) > 0 && featureRecord.get_IntegerData(3) <= 3
				});

				featureRecord = viewFeatures.Fetch();
			}
			viewFeatures.Close();

			// Each child level is loaded only after this level's view is closed.
			foreach (var feature in features)
			{
				feature.Children = CreateFeatures(database, feature);
			}

			// If the children hold at least two different states, for example one true and one
			// false, the parent becomes null without pushing that to its children or ancestors.
			// Otherwise the parent keeps the state from its own Level.
			if (parent != null)
			{
				// early out: calculate only if there is more than one state
				if ((features.Any(child => child.IsChecked.GetValueOrDefault()) ? 1 : 0) + 
					(features.Any(child => child.IsChecked == false) ? 1 : 0) + 
					(features.Any(child => child.IsChecked == null) ? 1 : 0) >= 2)
				{
					parent.SetIsChecked(null, false, false);
				}
			}

			return features;
		}
		FeatureViewModel _parent;

		public void GetDatabaseActions(ref List<DatabaseAction> listActions)
		{
			// Only an explicit false disables the feature, by moving it to level 1001.
			// Accessory_FTP instead sets the TSC_ALLOW_FTP property to '0'. A mixed (null) state
			// disables nothing.
			if (IsChecked == false)
			{
				if (Feature == "Accessory_FTP")
				{
					listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_FTP'", false));
				}
				else
				{
					listActions.Add(new DatabaseActionSQL("UPDATE Feature SET Feature.Level=1001 WHERE Feature.Feature='" + Feature + "'", false));
				}
			}
			else if (Feature == "Explorer_Menu_Extension")
			{
				// SNAGIT-3379 - Make the Context Menu extension selected by default (default level is 1000, set ours to 3 to be under the modified in this patch limit of 1000)
				listActions.Add(new DatabaseActionSQL("UPDATE Feature SET Feature.Level=3 WHERE Feature.Feature='" + Feature + "'", false));
			}

			// Children are visited whatever this node's own state is.
			foreach (var child in Children)
			{
				child.GetDatabaseActions(ref listActions);
			}
		}

		public void ReloadData(WindowsInstaller.Database database)
		{
			// A feature counts as checked unless its level is exactly 1001. The setter first
			// pushes that value to the children, then each child re-reads its own level.
			IsChecked = DatabaseHelper.GetFeatureLevel(database, Feature) != 1001;
			foreach(var child in Children)
			{
				child.ReloadData(database);
			}
		}

		public bool? IsChecked
		{
			get { return _isChecked; }
			set { SetIsChecked(value, true, true); }
		}

		/// <summary>
		/// Returns early when the value is unchanged, so no event fires and nothing propagates. A
		/// null value is never pushed down to children.
		/// </summary>
		private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			if (value == _isChecked)
				return;

			_isChecked = value;

			if (updateChildren && _isChecked.HasValue)
				Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

			if (updateParent && _parent != null)
				_parent.VerifyCheckState();

			OnPropertyChanged("IsChecked");
		}

		/// <summary>
		/// Matching children give their shared value; any difference gives null, and no children
		/// also give null. The result keeps moving up through the ancestors.
		/// </summary>
		void VerifyCheckState()
		{
			bool? state = null;
			for (int i = 0; i < Children.Count; ++i)
			{
				bool? current = Children[i].IsChecked;
				if (i == 0)
				{
					state = current;
				}
				else if (state != current)
				{
					state = null;
					break;
				}
			}
			SetIsChecked(state, false, true);
		}

		void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
