/*
 * Data-transfer classes describe database rows for logins, customers, invoices, devices and
 * activation keys. Each sealed row class derives from an abstract base that carries a DbScheme
 * name, and carries its own DbTable name. Each public property maps through its DbField string to
 * one column. The properties only read and write a private backing field, so any checks or
 * conversions must happen in the code that fills or stores them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Diagnostics;
using Pulsar.Sql;

namespace Pulsar.Complex.Licensing.Database.Dto.Authentication
{
	/// <summary>
	/// Abstract base for rows under the "Authentication" scheme; the protected constructor lets
	/// only derived classes be created.
	/// </summary>
	[DbScheme("Authentication")]
	public abstract class AuthenticationDto : Pulsar.Database.Dto
	{
		protected AuthenticationDto()
		{
		}
	}
	/// <summary>
	/// A login row; every property is a plain get/set with no validation, so null or empty strings
	/// are kept as given.
	/// </summary>
	[DbTable("Logins")]
	public sealed class LoginDto : AuthenticationDto
	{
		/// <summary>
		/// Hiding the backing fields from the debugger leaves only the matching public properties
		/// visible when inspecting an instance.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bk;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bl;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bm;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool bn;

		[DbField("Username")]
		public string Username
		{
			get
			{
				return bk;
			}
			set
			{
				bk = value;
			}
		}

		/// <summary>
		/// Salt and Verifier are held as strings exactly as the caller supplies them; no encoding,
		/// hashing or length check happens in this class.
		/// </summary>
		[DbField("Salt")]
		public string Salt
		{
			get
			{
				return bl;
			}
			set
			{
				bl = value;
			}
		}

		[DbField("Verifier")]
		public string Verifier
		{
			get
			{
				return bm;
			}
			set
			{
				bm = value;
			}
		}

		/// <summary>
		/// A new instance starts unbanned, because a bool field defaults to false.
		/// </summary>
		[DbField("Banned")]
		public bool Banned
		{
			get
			{
				return bn;
			}
			set
			{
				bn = value;
			}
		}

		/// <summary>
		/// Fields keep their type defaults until set: strings null and Banned false.
		/// </summary>
		public LoginDto()
		{
		}
	}
}
namespace Pulsar.Complex.Licensing.Database.Dto.Customers
{
	/// <summary>
	/// Derives from CustomersDto, which is declared further down; declaration order inside a
	/// namespace does not matter in C#.
	/// </summary>
	[DbTable("Customers")]
	public sealed class CustomerDto : CustomersDto
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bo;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bp;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bq;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string br;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Guid bs;

		[DbField("Name")]
		public string Name
		{
			get
			{
				return bo;
			}
			set
			{
				bo = value;
			}
		}

		/// <summary>
		/// The column name "E-Mail" differs from the property name, so the mapping must follow the
		/// attribute string rather than the property name.
		/// </summary>
		[DbField("E-Mail")]
		public string Email
		{
			get
			{
				return bp;
			}
			set
			{
				bp = value;
			}
		}

		[DbField("Description")]
		public string Description
		{
			get
			{
				return bq;
			}
			set
			{
				bq = value;
			}
		}

		[DbField("Phone")]
		public string Phone
		{
			get
			{
				return br;
			}
			set
			{
				br = value;
			}
		}

		/// <summary>
		/// Defaults to Guid.Empty until assigned; nothing here checks the value against a row in
		/// Logins.
		/// </summary>
		[DbField("LoginId")]
		public Guid LoginId
		{
			get
			{
				return bs;
			}
			set
			{
				bs = value;
			}
		}

		public CustomerDto()
		{
		}
	}
	/// <summary>
	/// Shared base for the Customers and Invoices tables; the protected constructor allows only
	/// derived row classes to be created.
	/// </summary>
	[DbScheme("Customers")]
	public abstract class CustomersDto : Pulsar.Database.Dto
	{
		protected CustomersDto()
		{
		}
	}
	[DbTable("Invoices")]
	public sealed class InvoiceDto : CustomersDto
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime bt;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bu;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Guid bv;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Guid bw;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string bx;

		/// <summary>
		/// The property shares its name with the System.DateTime type; C# resolves this, so the
		/// field declaration of that type still compiles.
		/// </summary>
		[DbField("DateTime")]
		public DateTime DateTime
		{
			get
			{
				return bt;
			}
			set
			{
				bt = value;
			}
		}

		[DbField("Number")]
		public string Number
		{
			get
			{
				return bu;
			}
			set
			{
				bu = value;
			}
		}

		/// <summary>
		/// CustomerId and WorkerId are plain Guids that default to Guid.Empty; no link to other
		/// rows is enforced in this class.
		/// </summary>
		[DbField("CustomerId")]
		public Guid CustomerId
		{
			get
			{
				return bv;
			}
			set
			{
				bv = value;
			}
		}

		[DbField("WorkerId")]
		public Guid WorkerId
		{
			get
			{
				return bw;
			}
			set
			{
				bw = value;
			}
		}

		[DbField("Description")]
		public string Description
		{
			get
			{
				return bx;
			}
			set
			{
				bx = value;
			}
		}

		public InvoiceDto()
		{
		}
	}
}
namespace Pulsar.Complex.Licensing.Database.Dto.Dictionary
{
	[DbTable("Devices")]
	public sealed class DeviceDto : DictionaryDto
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int bz;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ca;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cb;

		/// <summary>
		/// Accepts any int, including negatives and duplicates; uniqueness or range, if any, is not
		/// enforced here.
		/// </summary>
		[DbField("Index")]
		public int Index
		{
			get
			{
				return bz;
			}
			set
			{
				bz = value;
			}
		}

		[DbField("Name")]
		public string Name
		{
			get
			{
				return ca;
			}
			set
			{
				ca = value;
			}
		}

		[DbField("Description")]
		public string Description
		{
			get
			{
				return cb;
			}
			set
			{
				cb = value;
			}
		}

		public DeviceDto()
		{
		}
	}
	/// <summary>
	/// Abstract base for the "Dictionary" scheme, which DeviceDto derives from.
	/// </summary>
	[DbScheme("Dictionary")]
	public abstract class DictionaryDto : Pulsar.Database.Dto
	{
		protected DictionaryDto()
		{
		}
	}
}
namespace Pulsar.Complex.Licensing.Database.Dto.Keys
{
	/// <summary>
	/// Hash values arrive as finished strings; this class neither computes nor compares them.
	/// </summary>
	[DbTable("ActivationInformation")]
	public sealed class ActivationInformationDto : KeysDto
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Guid cc;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime cd;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ce;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cf;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cg;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ch;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ci;

		/// <summary>
		/// Defaults to Guid.Empty until assigned; nothing here checks the value against a row in
		/// ActivationKeys.
		/// </summary>
		[DbField("ActivationKeyId")]
		public Guid ActivationKeyId
		{
			get
			{
				return cc;
			}
			set
			{
				cc = value;
			}
		}

		[DbField("DateTime")]
		public DateTime DateTime
		{
			get
			{
				return cd;
			}
			set
			{
				cd = value;
			}
		}

		[DbField("TotalWorkplaceHash")]
		public string TotalWorkplaceHash
		{
			get
			{
				return ce;
			}
			set
			{
				ce = value;
			}
		}

		[DbField("OperatingSystemHash")]
		public string OperatingSystemHash
		{
			get
			{
				return cf;
			}
			set
			{
				cf = value;
			}
		}

		[DbField("CentralProcessorHash")]
		public string CentralProcessorHash
		{
			get
			{
				return cg;
			}
			set
			{
				cg = value;
			}
		}

		[DbField("HardDiskDrivesHash")]
		public string HardDiskDrivesHash
		{
			get
			{
				return ch;
			}
			set
			{
				ch = value;
			}
		}

		[DbField("MemoryHash")]
		public string MemoryHash
		{
			get
			{
				return ci;
			}
			set
			{
				ci = value;
			}
		}

		public ActivationInformationDto()
		{
		}
	}
	/// <summary>
	/// An activation-key row; its counters and flags are plain fields that other code must update.
	/// </summary>
	[DbTable("ActivationKeys")]
	public sealed class ActivationKeyDto : KeysDto
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int cj;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Guid ck;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int cl;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool cm;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool cn;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int co;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime? cp;

		[DbField("LicenseType")]
		public int LicenseType
		{
			get
			{
				return cj;
			}
			set
			{
				cj = value;
			}
		}

		[DbField("CustomerId")]
		public Guid CustomerId
		{
			get
			{
				return ck;
			}
			set
			{
				ck = value;
			}
		}

		/// <summary>
		/// Stored as a raw int; no bits are read or checked in this class.
		/// </summary>
		[DbField("FeaturesMask")]
		public int FeaturesMask
		{
			get
			{
				return cl;
			}
			set
			{
				cl = value;
			}
		}

		[DbField("BackupActivationFired")]
		public bool BackupActivationFired
		{
			get
			{
				return cm;
			}
			set
			{
				cm = value;
			}
		}

		[DbField("Banned")]
		public bool Banned
		{
			get
			{
				return cn;
			}
			set
			{
				cn = value;
			}
		}

		/// <summary>
		/// No bounds are applied: a new instance holds 0, and any int, including a negative one, is
		/// stored unchanged.
		/// </summary>
		[DbField("RollbacksCount")]
		public int RollbacksCount
		{
			get
			{
				return co;
			}
			set
			{
				co = value;
			}
		}

		/// <summary>
		/// The only nullable date here, so a key with no recorded rollback holds null rather than
		/// DateTime.MinValue.
		/// </summary>
		[DbField("LastRollbackDate")]
		public DateTime? LastRollbackDate
		{
			get
			{
				return cp;
			}
			set
			{
				cp = value;
			}
		}

		/// <summary>
		/// A new instance has LicenseType 0, FeaturesMask 0, RollbacksCount 0, both flags false,
		/// CustomerId Guid.Empty and LastRollbackDate null.
		/// </summary>
		public ActivationKeyDto()
		{
		}
	}
}
