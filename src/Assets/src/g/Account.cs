/*
 * Holds one account's username and password as a value pair, read back only through the two
 * getters.
 */
using System.Net.Sockets;
using UnityEngine;


namespace Assets.src.g
{
public struct Account
{
		private string username;
		private string password;

		public Account(string username, string password)
		{
			this.username = username;
			this.password = password;
		}

		public string getUsername() { return username; }
		public string getPassword() { return password; }
}
}
