/*
 * Named server environments: Local, Develop, Test and Production.
 */
using System;
using ZergRush;
using ZergRush.ReactiveCore;
using static RestBase;
using Google.Protobuf;

namespace GameCore.Net.Rest
{
	public enum Environment
	{
		Local,
		Develop,
		Test,
		Production,
	}
}
