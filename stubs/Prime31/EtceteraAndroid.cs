// Stand-in for Prime31's Etcetera plug-in for Android (native dialogs, e-mail, notifications, images): records each
// call and shows nothing; there is no device here, so no notification, photo or dialog answer ever arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;
		public static event Action<string> notificationReceivedEvent;
		public static event Action albumChooserCancelledEvent;
		public static event Action<string> albumChooserSucceededEvent;
		public static event Action photoChooserCancelledEvent;
		public static event Action<string> photoChooserSucceededEvent;
	}

	public static class EtceteraAndroid
	{
		public static readonly List<string> Calls = new List<string>();

		static void Record(string sCall, params object[] args)
		{
			Calls.Add(sCall + "(" + string.Join(", ", args) + ")");
		}

		public static void setAlertDialogTheme(int theme) { Record("setAlertDialogTheme", theme); }
		public static void showAlert(string title, string message, string positiveButton, string negativeButton) { Record("showAlert", title, message, positiveButton, negativeButton); }
		public static void showAlert(string title, string message, string positiveButton) { Record("showAlert", title, message, positiveButton); }
		public static void promptToTakePhoto(string name) { Record("promptToTakePhoto", name); }
		public static void promptForPictureFromAlbum(string name) { Record("promptForPictureFromAlbum", name); }
		public static bool saveImageToGallery(string pathToPhoto, string title) { Record("saveImageToGallery", pathToPhoto, title); return false; }
		public static void showProgressDialog(string title, string message) { Record("showProgressDialog", title, message); }
		public static void hideProgressDialog() { Record("hideProgressDialog"); }
		public static void showWebView(string url) { Record("showWebView", url); }
		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath = null) { Record("showEmailComposer", toAddress, subject, text, isHTML, attachmentFilePath); }
		public static bool isSMSComposerAvailable() { Record("isSMSComposerAvailable"); return false; }
		public static void shareImageWithNativeShareIntent(string pathToImage) { Record("shareImageWithNativeShareIntent", pathToImage); }
		public static void openReviewPageInPlayStore(bool useAmazonAppStore) { Record("openReviewPageInPlayStore", useAmazonAppStore); }
		public static void checkForNotifications() { Record("checkForNotifications"); }
		public static void cancelNotification(int notificationId) { Record("cancelNotification", notificationId); }
		public static Vector2 getImageSizeAtPath(string imagePath) { Record("getImageSizeAtPath", imagePath); return Vector2.zero; }
		public static void scaleImageAtPath(string imagePath, float scale) { Record("scaleImageAtPath", imagePath, scale); }
	}
}
