/*
 * Serializable store entry: an ID, a name, and untyped public and private key information.
 */
using System;

namespace Veldetor.Secure.Store {
	[Serializable]
	internal struct Principal {
		public int ID;
		public string name;
		public Object publicInfo;
		public Object privateInfo;
	} // struct Principal
} // namespace Veldetor.Secure.Store
