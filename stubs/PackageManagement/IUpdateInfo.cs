// Part of the stand-in for the platform: the package engine's update information of an installed package (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum UpdateType
	{
		Unknown, NoUpdate, FreeUpdate, Update,
		/// <summary>The store's names (part 025) of the same kinds.</summary>
		NotExist = NoUpdate, Free = FreeUpdate, OnRequest = Update
	}

	public interface IUpdateInfo
	{
		UpdateType UpdateType { get; }
		string Version { get; }
		string UpdateURL { get; }
		string Info { get; }
	}
}
