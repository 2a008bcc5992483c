/*
 * Fills the shell header with the signed-in user's name, avatar and two company fields. The
 * constructor subscribes to a "UserLogat" message carrying a user id, and the handler calls
 * DS.LoginUser before reading values from "USR" and "SOC" into the bound properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace zalteno.ViewModels
{
	public class ShellViewModel : BaseViewModel
	{
		private int UserId;

		private string _username = string.Empty;
		
		public string UserName
		{
			get => _username;
			set => SetProperty(ref _username, value);
		}

		private string _image = "user_default.png";

		private string _socname = string.Empty;
		public string SocName
		{
			get => _socname;
			set => SetProperty(ref _socname, value);
		}

		private string _gestname = string.Empty;
		public string GestName
		{
			get => _gestname;
			set => SetProperty(ref _gestname, value);
		}

		public string HeaderImage
		{
			get => _image;
			set => SetProperty(ref _image, value);
		}

		public ShellViewModel()
		{
			// A "UserLogat" message with an int payload from any sender triggers a reload.
			MessagingCenter.Subscribe<object, int>(this, "UserLogat", (sender, id) => SetDataPrg(id));
		}

		/// <summary>
		/// Being async void, exceptions are not returned to a caller, and the properties change one
		/// after another.
		/// </summary>
		private async void SetDataPrg(int IdUser)
		{
			await DS.LoginUser(IdUser);

			string lastName = await DS.GetItemAsync("USR", "nume");
			string firstName = await DS.GetItemAsync("USR", "prenume");
			// For example, "Pop" and "Ana" give "Pop Ana"; a null part counts as empty, leaving a
			// stray space.
			UserName = lastName + " " + firstName;

			string avatar = await DS.GetItemAsync("USR", "avatar");
			// An empty or missing avatar shows user_default.png, also after a previous user's avatar.
			if (!string.IsNullOrEmpty(avatar))
			{
				HeaderImage = avatar;
			}
			else HeaderImage = "user_default.png";

			SocName = await DS.GetItemAsync("SOC", "denumire");

			GestName = await DS.GetItemAsync("SOC", "numegest");
		}
	}
}
