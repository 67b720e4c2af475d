using System.Security.Cryptography;

using Veldetor.Secure.Algorithm.VeldetorStandard;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Store.Manager {
	/// <summary>
	/// Keeps RSA keys in a store. The keys are stored as RSAWrapper, because RSAParameters drops
	/// its private fields when serialized.
	/// </summary>
	public class RSAStoreManager : IStoreManager {
		private IStore store;
		private int keySize;

		/// <summary>
		/// Makes 2048-bit keys.
		/// </summary>
		public RSAStoreManager(IStore store)
			: this(store, 2048) {
		}

		/// <exception cref="Veldetor.Secure.InvalidKeySizeException">If RSA cannot make keys of the given size.</exception>
		public RSAStoreManager(IStore store, int keySize) {
			if (!WriteRequestCommand.ValidKeySize(keySize)) {
				throw new InvalidKeySizeException("keySize", keySize);
			}

			this.store = store;
			this.keySize = keySize;
		}

		public int[] RegisteredIDs {
			get { return store.RegisteredIDs; }
		}

		public bool Contains(int ID) {
			return store.Contains(ID);
		}

		/// <exception cref="Veldetor.Secure.InformationException">If the ID hasn't been registered.</exception>
		public string FindName(int ID) {
			if (!store.Contains(ID)) {
				throw MissingID(ID);
			}

			return store.FindName(ID);
		}

		/// <exception cref="Veldetor.Secure.InformationException">If the ID keeps no RSA public key.</exception>
		public RSAParameters FindPublicInfo(int ID) {
			return Unwrap(ID, store.FindPublicInfo(ID));
		}

		/// <exception cref="Veldetor.Secure.InformationException">If the ID keeps no RSA private key.</exception>
		public RSAParameters FindPrivateInfo(int ID) {
			return Unwrap(ID, store.FindPrivateInfo(ID));
		}

		public bool HasPublicInfo(int ID) {
			return store.HasPublicInfo(ID);
		}

		/// <summary>
		/// False for an ID the store does not hold, so an archive for several recipients opens
		/// for whichever one this store has.
		/// </summary>
		public bool HasPrivateInfo(int ID) {
			if (!store.Contains(ID)) {
				return false;
			}

			return store.HasPrivateInfo(ID);
		}

		/// <summary>
		/// Makes a key pair of the manager's key size: the public key first, then the private one.
		/// </summary>
		private RSAWrapper[] MakeKeyPair() {
			RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(keySize);

			try {
				return new RSAWrapper[] { Wrap(RSA.ExportParameters(false)), Wrap(RSA.ExportParameters(true)) };
			} finally {
				RSA.Clear();
			}
		}

		public int Register(string name) {
			RSAWrapper[] keyPair = MakeKeyPair();

			return store.Register(name, keyPair[0], keyPair[1]);
		}

		/// <exception cref="Veldetor.Secure.Store.RegisteredIDException">If the ID already exists with the store.</exception>
		public void Register(string name, int ID) {
			if (store.Contains(ID)) {
				throw new RegisteredIDException("ID", ID);
			}

			RSAWrapper[] keyPair = MakeKeyPair();

			store.Register(name, ID, keyPair[0], keyPair[1]);
		}

		public bool Unregister(int ID) {
			return store.Unregister(ID);
		}

		public bool ValidName(string name) {
			return store.ValidName(name);
		}

		private static InformationException MissingID(int ID) {
			InformationException missingID = new InformationException();
			missingID.Add(ID);

			return missingID;
		}

		internal static RSAWrapper Wrap(RSAParameters parameters) {
			RSAWrapper wrapper;
			wrapper.D = parameters.D;
			wrapper.DP = parameters.DP;
			wrapper.DQ = parameters.DQ;
			wrapper.Exponent = parameters.Exponent;
			wrapper.InverseQ = parameters.InverseQ;
			wrapper.Modulus = parameters.Modulus;
			wrapper.P = parameters.P;
			wrapper.Q = parameters.Q;

			return wrapper;
		}

		private static RSAParameters Unwrap(int ID, object info) {
			if (!(info is RSAWrapper)) {
				throw MissingID(ID);
			}

			RSAWrapper wrapper = (RSAWrapper)info;
			RSAParameters parameters = new RSAParameters();
			parameters.D = wrapper.D;
			parameters.DP = wrapper.DP;
			parameters.DQ = wrapper.DQ;
			parameters.Exponent = wrapper.Exponent;
			parameters.InverseQ = wrapper.InverseQ;
			parameters.Modulus = wrapper.Modulus;
			parameters.P = wrapper.P;
			parameters.Q = wrapper.Q;

			return parameters;
		}
	} // class RSAStoreManager
} // namespace Veldetor.Secure.Store.Manager
