/*
 * Queues a command that searches an XML envelope for the first recipient whose private RSA key is
 * in the store, then uses that key to decrypt the session key and IV into the session. Add checks
 * the list, and the constructor checks the source, session and address. Later, ExecuteLogic moves
 * the source's shared reader forward, so the reader must still be before the envelope section when
 * the command runs. Recipient IDs that have no stored private key are collected for the error
 * raised when none matches.
 */
using System;
using System.Security.Cryptography;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store;
using Veldetor.Secure.Store.Manager;

namespace Veldetor.Secure.Algorithm.VeldetorStandard
{
	internal class ReadEnvelopeCommand : Command
	{
		#region Fields
		private SourceParameters source;
		private SessionParameters session;
		private AddressParameters address;
		#endregion

		#region Constructors
		private ReadEnvelopeCommand(SourceParameters source, SessionParameters session, AddressParameters address)
		{
			if (!ValidSource(source)) throw new InvalidSourceException("source", source);
			if (!ValidSession(session)) throw new InvalidSessionException("session", session);
			if (!ValidAddress(address)) throw new InvalidAddressException("address", address);

			this.source = source;
			this.session = session;
			this.address = address;
		}
		#endregion

		#region Methods
		public static void Add(CommandList list, SourceParameters source, SessionParameters session, AddressParameters address)
		{
			if (!ValidList(list)) throw new InvalidListException("list", list);

			try { list.Add(new ReadEnvelopeCommand(source, session, address)); }
			catch (InvalidCommandException) { throw; }
		}

		public static bool ValidList(CommandList list)
		{
			if (list == null) return false;

			return true;
		}
		public static bool ValidSource(SourceParameters source)
		{
			if (source == null) return false;
			if (!source.Valid()) return false;
			if (!source.Extended()) return false;

			return true;
		}
		public static bool ValidSession(SessionParameters session)
		{
			if (session == null) return false;
			// The session must still be uninitialized, because ExecuteLogic is what initializes it
			// from the envelope.
			if (session.Initialized()) return false;

			return true;
		}
		public static bool ValidAddress(AddressParameters address)
		{
			if (address == null) return false;
			if (!address.Extended()) return false;

			return true;
		}

		public override void ExecuteLogic()
		{
			if (!source.Valid()) throw new InvalidSourceException("source", source);
			// These checks repeat here because the source or session can change between queueing
			// and running.
			if (session.Initialized()) throw new InvalidSessionException("session", session);

			// Create store manager.
			RSAStoreManager manager = new RSAStoreManager(address.Store);

			// Inside this try, any failure not rethrown by name, such as bad Base64, a missing
			// envelope, key or iv element, or a failed XML read, becomes InvalidSourceException.
			try
			{
				if (!source.OpenXmlSection("envelope")) throw new Exception();

				int recipientID = 0;
				bool recipientPrivateKey = false;
				InformationException invalids = new InformationException();

				// For each recipient-key elements.
				bool jumpout = false;
				// Example: for recipients 3 and 7 where only 7 has a stored private key, 3 goes
				// into invalids, 7 initializes the session, and jumpout ends the loop.
				while (!jumpout && source.Reader.ReadToFollowing("recipient"))
				{
					// The first attribute is read as the ID whatever its name; a missing attribute
					// or a non-numeric value ends as InvalidSourceException through the final
					// catch.
					source.Reader.MoveToAttribute(0);
					int ID = Convert.ToInt32(source.Reader.Value);

					// If recipient ID is registered in specified store.
					if (!manager.HasPrivateInfo(ID))
					{
						invalids.Add(ID);
					}
					else
					{
						recipientID = ID;
						recipientPrivateKey = true;
					}

					// Returns from the attribute to the recipient element, so ReadToDescendant
					// below searches that element's children.
					if (!source.Reader.MoveToElement()) throw new Exception();

					if (recipientPrivateKey && !jumpout)
					{
						// Create RSA cryptographic service provider.
						RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

						// The key and IV below are decrypted with false, which selects PKCS#1 v1.5
						// padding rather than OAEP. A stored entry that can't be read is added to
						// the collected IDs, and the whole collection is thrown.
						try { RSA.ImportParameters(manager.FindPrivateInfo(recipientID)); }
						catch (UnregisteredIDException) { throw; }
						catch (InformationException) { invalids.Add(recipientID); throw invalids; }

						if (!source.Reader.ReadToDescendant("key"))
							throw new Exception();

						// Get encrypted session key.
						byte[] encryptedKey = Convert.FromBase64String(source.Reader.ReadString());

						if (!source.Reader.ReadToNextSibling("iv"))
							throw new Exception();

						// Get encrypted session IV.
						byte[] encryptedIV = Convert.FromBase64String(source.Reader.ReadString());

						// Decrypt session key.
						byte[] key = RSA.Decrypt(encryptedKey, false);
						// Decrypt session IV.
						byte[] IV = RSA.Decrypt(encryptedIV, false);

						// Initialize session parameters with private key and IV.
						if (!session.Initialize(key, IV)) throw new InvalidSessionException("session", session);

						source.Reader.MoveToElement();
						jumpout = true;
					}
				}

				if (!recipientPrivateKey) throw new PrivateKeyNotFoundException("File does not have a key that you can use.", invalids);
			}
			catch (CryptographicException) { throw; }
			catch (InvalidSessionException) { throw; }
			catch (PrivateKeyNotFoundException) { throw; }
			catch (UnregisteredIDException) { throw; }
			catch (InformationException) { throw; }
			catch (Exception) { throw new InvalidSourceException("source", source); }
		}
		/// <summary>Can read command execute?</summary>
		public override bool CanExecute()
		{
			if (!source.Valid()) return false;
			if (session.Initialized()) return false;

			return true;
		}
		#endregion
	}
}
