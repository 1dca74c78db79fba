/*
 * Serves as the abstract base for wizard pages. It exposes installer state read from the
 * application's main window: database, original file paths, and product ID, version and name. It
 * replaces bracketed placeholders in page text with product values. The title is rewritten on
 * Initialized. Content, file filters and TextBlock runs are rewritten on the first Loaded through
 * InitializePage, which derived pages extend by calling the base. InitializePage also subscribes
 * to navigation so a visible page with an error message cancels leaving it. Derived pages override
 * GetDatabaseActions, ReloadData and GetErrorMessage. Bindable properties can use SetProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using WindowsInstaller;
using System.Windows.Navigation;
using System.Runtime.CompilerServices;
using Deployment_Tool.UserControls;

namespace Deployment_Tool
{
	///////////////////////////////////////////////////////////////////////////
	//
	// This is a WPF page implemention that is used in the deployment wizard.
	//
	// The mandate for the class is to provide information about the order of
	// the page within the wizard and what database actions the page
	// represents.
	//
	//
	public abstract class DeploymentPage : Page, INotifyPropertyChanged
	{
		#region Construction
		/// <summary>
		/// Both handlers are attached here. _pageInitialize makes sure a repeated Loaded event does
		/// not run InitializePage again.
		/// </summary>
		public DeploymentPage()
		{
			pageOrder = 0;
			pageImage = "Blank.png";
			_pageInitialize = false;

			Loaded += new RoutedEventHandler(DeploymentPage_Loaded);
			Initialized += new EventHandler(DeploymentPage_Initialized);

			// make sure the background of each page is transparent
			Background = Brushes.Transparent;
		}
		/// <summary>
		/// Runs before Loaded. If product data is not yet available, MakeReplacements returns the
		/// title unchanged and its placeholders remain.
		/// </summary>
		void DeploymentPage_Initialized(object sender, EventArgs e)
		{
			string title = this.Title;
			string newTitle = MakeReplacements(title);
			if (newTitle != title)
			{
				this.Title = newTitle;
			}
		}

		/// <summary>
		/// Returns the input untouched unless both product name and version exist. [ProductVersion]
		/// becomes the major number only, so 13.1.2 gives "13". The output tokens apply only to one
		/// product ID. Below 13.0.0, "[Outputs]" becomes "Accessories" and "[outputs]" becomes
		/// "accessories". "[output accessories]" has a space, so the "[output]" replacement does
		/// not touch it.
		/// </summary>
		private string MakeReplacements(string input)
		{
			if (this.productName == null || this.productVersion == null)
				return input;

			string output = input.Replace("[ProductName]", this.productName);
			output = output.Replace("[ProductVersion]", this.productVersion.Major.ToString());

			if (this.productID == MainWindow.Product.Snagit)
			{
				string newOutputs = "Outputs";
				string newOutput = "Output";
				string newOutputsLower = "outputs";
				if (this.productVersion < new Version("13.0.0"))
				{
					// for 12
					newOutputs = "Accessories";
					newOutput = "Accessory";
					newOutputsLower = "output accessories";
				}
				output = output.Replace("[Outputs]", newOutputs);
				output = output.Replace("[outputs]", newOutputs.ToLower());
				output = output.Replace("[Output]", newOutput);
				output = output.Replace("[output]", newOutput.ToLower());
				output = output.Replace("[output accessories]", newOutputsLower); // a custom string
			}

			return output;
		}

		/// <summary>
		/// Placeholder replacement needs a product name. The navigation handler is attached whether
		/// or not it exists, so error-based cancelling starts only after the first load.
		/// </summary>
		protected virtual void InitializePage()
		{
			if (this.productName != null)
			{
				// figure out who we need to update. Must be a user control we know about and contain the proper content
				var contentControls = FindVisualChildren<ContentControl>(this);
				foreach (ContentControl content in contentControls)
				{
					// if we have a string, do any replacements
					if (content.Content != null)
					{
						var initContent = content.Content as String;
						if (initContent != null)
						{
							var newContent = MakeReplacements(initContent);
							if (newContent != initContent)
							{
								content.Content = newContent;
							}
						}
					}

					// do any fileFilter replacements
					if (content is AddRemoveFiles)
					{
						// AddRemoveFiles controls also carry placeholders in their file filter,
						// which is not part of Content.
						var initFilter = (content as AddRemoveFiles).FileFilter ;
						var newFilter = MakeReplacements(initFilter);
						if (newFilter != initFilter)
						{
							(content as AddRemoveFiles).FileFilter = newFilter;
						}
					}
				}

				// handle <Run> objects inside of a <TextBlock> 
				var textBlocks = FindVisualChildren<TextBlock>(this);
				foreach (TextBlock tb in textBlocks)
				{
					// Only Run objects directly in the TextBlock's Inlines are handled; runs
					// nested inside other inline elements are not visited.
					for (int i = 0; i < tb.Inlines.Count; i++)
					{
						if (tb.Inlines.ElementAt(i) is Run)
						{
							Run run = (Run)tb.Inlines.ElementAt(i);
							var initValue = run.Text;
							var newValue = MakeReplacements(initValue);
							if (newValue != initValue)
							{
								run.Text = newValue;
							}
						}
					}
				}
			}

			NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
		}
		#endregion //Construction

		#region Public_Methods
		/// <summary>
		/// By default this adds nothing and reports success. Overrides receive the open database
		/// and may append to listActions or set strError.
		/// </summary>
		public virtual bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions,
			ref string strError)
		{
			// Do nothing by default
			return true;
		}

		public virtual void ReloadData()
		{
		}
		#endregion // Public_Methods

		#region Public_Properties
		public int pageOrder { get; protected set; }

		public string pageImage
		{
			get
			{
				return _pageImage;
			}
			// The getter returns the stored value with the Pages\Icons\ prefix, so "Blank.png"
			// reads back as Pages\Icons\Blank.png. A null or empty value keeps the previous image.
			protected set
			{
				// If the image is set to an empty string, keep the current image.
				if (!string.IsNullOrEmpty(value))
				{
					_pageImage = @"Pages\Icons\" + value;
				}
			}
		}
		#endregion //Public_Properties

		#region Protected_Members
		public virtual string GetErrorMessage()
		{
			return null;
		}

		/// <summary>
		/// This and the accessors below return null, or Product.Unknown, when the application's
		/// main window is not a MainWindow.
		/// </summary>
		protected string MSIFileName
		{
			get
			{
				if (null != mainWindow)
					return mainWindow.m_strOriginalMSI;

				return null;
			}
		}

		protected string MSTFileName
		{
			get
			{
				if (null != mainWindow)
					return mainWindow.m_strOriginalMST;

				return null;
			}
		}

		protected Database database
		{
			get
			{
				if (null != mainWindow)
					return mainWindow.m_database;

				return null;
			}
		}

		protected Version productVersion
		{
			get
			{
				if (null != mainWindow)
					return mainWindow.m_versionProduct;
				return null;
			}
		}

		protected MainWindow.Product productID
		{
			get
			{
				if (null != mainWindow)
					return (mainWindow.m_product);

				return MainWindow.Product.Unknown;
			}
		}

		protected string productName
		{
			get
			{
				if (null != mainWindow)
					return (mainWindow.ProductName);

				return null;
			}
		}

		// Default is hidden
		public virtual Visibility IsItemVisible
		{
			get
			{
				// Pages using this stay collapsed until the main window has an installer database
				// open.
				if (null == database)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		// SNAGIT-30407 - Be able to hide pages depending on Snagit versions
		public Visibility ShowControlForSnagitOrCamtasiaOnly
		{
			get
			{
				// Uses Hidden, which keeps layout space, unlike the other visibility properties
				// here, which use Collapsed.
				if (MainWindow.Product.Camtasia != productID && MainWindow.Product.Snagit != productID)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}
		public Visibility ShowControlForSnagitOnly
		{
			get
			{
				if (MainWindow.Product.Snagit != productID)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public Visibility ShowControlForCamtasiaStudioOnly
		{
			get
			{
				if (MainWindow.Product.Camtasia != productID)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public Visibility ShowControlForSnagitStrictlyHigherThan13_0_0
		{
			get
			{
				// Shows for that product ID at version 13.0.0 and above; 13.0.0 itself is visible.
				if (MainWindow.Product.Snagit != productID || !(this.productVersion >= new Version("13.0.0")))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public string pageTitle
		{
			get
			{ return Title; }
		}
		#endregion //Protected_Members

		#region Protected_Properties
		protected string TempDir
		{
			get
			{
				// Read directly from the main window, without the null check the other accessors
				// make.
				return mainWindow.TempDir;
			}
		}
		#endregion //Protected_Properties

		#region Private_Members
		/// <summary>
		/// Recursive depth-first walk of the visual tree. A matching child is yielded before its
		/// own descendants, and the walk also descends into matching children.
		/// </summary>
		private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
					{
						yield return (T)child;
					}

					foreach (T childOfChild in FindVisualChildren<T>(child))
					{
						yield return childOfChild;
					}
				}
			}
		}

		private void DeploymentPage_Loaded(object sender, RoutedEventArgs e)
		{
			if (!_pageInitialize)
			{
				InitializePage();
				_pageInitialize = true;
			}
		}

		/// <summary>
		/// Any navigation away is cancelled while GetErrorMessage returns text. The IsVisible check
		/// stops hidden pages that share the navigation service from blocking it.
		/// </summary>
		private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			if(IsVisible)
			{
				if (!string.IsNullOrEmpty(GetErrorMessage()))
				{
					// we're navigating away from the page
					// if we have errors we need to let the user know they can't proceed
					e.Cancel = true;
				}
			}
		}
		#endregion //Private_Members

		#region Private_Properties
		private MainWindow mainWindow
		{
			get
			{
				// Looked up on every access rather than cached.
				return Application.Current.MainWindow as MainWindow;
			}
		}
		private bool _pageInitialize { get; set; }
		private string _pageImage;
		#endregion //Private_Properties

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns false and raises no event when Object.Equals reports no change. CallerMemberName
		/// fills in the calling property's name.
		/// </summary>
		public bool SetProperty<T>(ref T currentValue, T newValue,
			[CallerMemberName] String propertyName = null)
		{
			if (Object.Equals(currentValue, newValue))
			{
				return false; // no change required
			}
			currentValue = newValue;
			OnPropertyChanged(propertyName);
			return true;
		}

		#endregion
	}

}
