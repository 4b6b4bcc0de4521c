/*
 * Wraps the game's protobuf REST API behind a lazily built singleton that lives on a
 * RestClientCarrier. Each endpoint is a call object, built on first use by CreateGenericCall and
 * then reused. The Call methods wrap a message in a RequestContainer stamped with a running
 * request id, build, version and the stored token, and then send it. Replies are parsed into
 * StateMain and routed to per-endpoint handlers that chain the auth flow: start or login obtains a
 * token, and then main syncs the profile. Sequenced calls show a blocker while they run and a
 * retry dialog when they fail.
 */
using UnityEngine;
using System;
using System.IO;
using Google.Protobuf;
using GameCore;
using GameCore.Net.Rest.Binders;
using PurchaseDataCollector = GameCore.PurchaseDataCollector;
using GameCore.UI;
using GameCore.Tools;
using Net;
using GameCore.Data;
using GameCore.UI.Common;
using GameCore.UI.Shop;

namespace GameCore.Net.Rest
{
	[Serializable]
	public class RestClient : RestBase
	{
		#region Singleton
		private static RestClient _inst;
		/// <summary>
		/// Clears the cached instance before the first scene loads, so a new play session does not
		/// reuse a client left in the static field by an earlier one.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]private static void ClearInst() { _inst = null; }
		public static RestClient Inst
		{
			get
			{
				// Lookup order: an existing carrier in the scene, otherwise a new GameObject with
				// one added. Init then runs once per instance, guarded by _inited.
				if (_inst == null)
				{
					var carrier = FindObjectOfType<RestClientCarrier>();
					if (carrier == null)
					{
						var obj = new GameObject("RestClient");
						carrier = obj.AddComponent<RestClientCarrier>();
					}
					_inst = carrier.RestClient;
					_inst._scheduler = carrier.Scheduler;
				}
				if (!_inst._inited)
				{
					_inst.Init();
					_inst._inited = true;
				}
				return _inst;
			}
		}
		#endregion

		readonly IApiCallProcessFactory __factory = new ApiCallUWRProcess.Factory();
		protected override IApiCallProcessFactory _factory { get { return __factory; } }

		[SerializeField] Environment _environment = Environment.Production;
		[SerializeField] int _protocolVersion = 2;
		[SerializeField] int _build = 1;

		protected override Environment environment { get { return _environment; } }
		public Environment Environment { get { return _environment; } }
		protected override int protocolVersion { get { return _protocolVersion; } }

		/// <summary>
		/// Null when no id is stored. The Call methods send an empty string instead, because
		/// generated protobuf string setters reject null.
		/// </summary>
		public string googleId
		{
			get { return PlayerPrefs.HasKey("google-id") ? PlayerPrefs.GetString("google-id") : null; }
			set { PlayerPrefs.SetString("google-id", value); }
		}

		protected override void BeforeSendApiCall(ApiCall.BaseApiCallProcess process)
		{
			if (!_debug) return;
			UIDialogs_Standart.inst.InitDialog("apiCall: " + process.Url, "token: " + _token);
		}

		/// <summary>
		/// The token is kept in PlayerPrefs under tokenKey, so it survives restarts. Null means
		/// none is stored, which sends CallAuthStart through /auth/start.
		/// </summary>
		protected override string _token { get { return PlayerPrefs.HasKey(tokenKey) ? PlayerPrefs.GetString(tokenKey) : null; } set { PlayerPrefs.SetString(tokenKey, value); } }
		public string token { get { return _token; } }

		[SerializeField]private int _version;
		public int version { get { return _version; } }
		public int build { get { return _build; } }

		#region Api calls

		[NonSerialized] private int charId;
		[NonSerialized] private long matchId;
		[NonSerialized] public string appleId;
		Action<bool> _onAuthStart;
		Action<bool> _onMain;
		Action<bool> _onLogin;
		/// <summary>
		/// Id stamped on the next outgoing container. MakeContainer advances it, and ParseStateMain
		/// resets it from the server.
		/// </summary>
		uint _requestId;

		bool _inited;
		bool _debug;
		UIBlocker __blocker = null;
		UIBlocker _blocker { get { return __blocker ?? (__blocker = UIBlocker.Inst); } }
		#region Calls

		const float _timeout = 10;

		/// <summary>
		/// Builds a sequenced call whose binary body is parsed into StateMain. A 200 reply goes to
		/// OnResponse, or to OnCommonResponse when none is given, so a custom handler replaces the
		/// profile sync done there. Every status code also reaches OnCommonResponseCode. The inner
		/// error code and text are read from StateMain.Error and Descript and passed to
		/// OnInnerError, or only logged when none is given.
		/// </summary>
		IApiCallWithProto CreateGenericCall(string url, string type, System.Action<StateMain> OnResponse = null, Action<int, string> OnInnerError = null)
		{
			return RestBase.ApiCall
				   .Create(this, apiUrl + url)
				   .SequencedCall()
				   .ParseBinary(ParseStateMain)
				   .OnResponse(200, OnResponse ?? OnCommonResponse)
				   .OnGenericResponse(code => OnCommonResponseCode(type, code))
				   .OnError(msg => Debug.LogError(type + " error: " + msg))
				   .SetTimeout(_timeout)
				   .SetInnerErrorGetter<StateMain>(0, msg => msg.Error, msg => msg.Descript)
				   .OnGenericInnerError(OnInnerError ?? ((code, msg) => Debug.Log(type + " innerErrror: " + code + ", " + msg))) as IApiCallWithProto;
		}

		/// <summary>
		/// Same chain, except the body is not parsed, there is no 200 handler and inner errors are
		/// only logged.
		/// </summary>
		IApiCallWithProto CreateGenericCallDontParse(string url, string type)
		{
			return RestBase.ApiCall
				   .Create(this, apiUrl + url)
				   .SequencedCall()
				   .DontParse()
				   .OnGenericResponse(code => OnCommonResponseCode(type, code))
				   .OnError(msg => Debug.LogError(type + " error: " + msg))
				   .SetTimeout(_timeout)
				   .SetInnerErrorGetter<StateMain>(0, msg => msg.Error, msg => msg.Descript)
				   .OnGenericInnerError((code, msg) => Debug.Log(type + " innerErrror: " + code + ", " + msg)) as IApiCallWithProto;			
		}

		#region State

		/// <summary>
		/// Each endpoint's call object is created on first access and then reused, so the handlers
		/// given here stay fixed for the client's lifetime.
		/// </summary>
		IApiCallWithProto __authStart;
		IApiCallWithProto _authStart { get { return __authStart ?? (__authStart = CreateGenericCall("/auth/start", 
			"AuthStart", OnStartResponse, OnAuthStartAlreadyExists)); } }

		IApiCallWithProto __authLogin;
		IApiCallWithProto _authLogin { get { return __authLogin ?? (__authLogin = CreateGenericCall("/auth/login", 
			"AuthLogin", OnLoginResponse, OnLoginError)); } }

		IApiCallWithProto __authSave;
		IApiCallWithProto _authSave { get { return __authSave ?? (__authSave = CreateGenericCall("/auth/save", 
			"AuthSave", OnAuthSave)); } }

		IApiCallWithProto __main;
		IApiCallWithProto _main { get { return __main ?? (__main = CreateGenericCall("/main", 
			"Main", OnMainResponse, OnMainError)); } }

		#endregion


		IApiCallWithProto __userInfo;
		IApiCallWithProto _userInfo { get { return __userInfo ?? (__userInfo = CreateGenericCall("/user/info", "User")); } }

		IApiCallWithProto __saveName;
		IApiCallWithProto _saveName { get { return __saveName ?? (__saveName = CreateGenericCall("/user/saveName", 
			"SaveName", OnCommonResponse, OnSaveNameError)); } }

		IApiCallWithProto __moveItem;
		IApiCallWithProto _moveItem { get { return __moveItem ?? (__moveItem = CreateGenericCall("/user/moveItem", "MoveItem")); } }

		IApiCallWithProto __buyItem;
		IApiCallWithProto _buyItem { get { return __buyItem ?? (__buyItem = CreateGenericCall("/shop/buyItem", "BuyItem")); } }

		IApiCallWithProto __levelUp;
		IApiCallWithProto _levelUp { get { return __levelUp ?? (__levelUp = CreateGenericCall("/user/character/levelUp", "LevelUp")); } }

		IApiCallWithProto __upgradeSkill;
		IApiCallWithProto _upgradeSkill { get { return __upgradeSkill ?? (__upgradeSkill = CreateGenericCall("/user/character/upgradeSkill", "UpgradeSkill")); } }

		IApiCallWithProto __payment;
		/// <summary>
		/// Payment uses OnPaymentProcessed instead of the common handler, so its reply never goes
		/// through Profile.OnSync.
		/// </summary>
		IApiCallWithProto _payment { get { return __payment ?? (__payment = CreateGenericCall("/payment", "Payment", OnPaymentProcessed)); } }

		#region Admin
		IApiCallWithProto __adminLevelUp;
		IApiCallWithProto _adminLevelUp { get { return __adminLevelUp ?? (__adminLevelUp = CreateGenericCall("/admin/levelUp", "AdminLevelUp")); } }

		IApiCallWithProto __adminResetLevel;
		IApiCallWithProto _adminResetLevel { get { return __adminResetLevel ?? (__adminResetLevel = CreateGenericCall("/admin/resetLevel", "AdminResetLevel")); } }

		IApiCallWithProto __adminRankUp;
		IApiCallWithProto _adminRankUp { get { return __adminRankUp ?? (__adminRankUp = CreateGenericCall("/admin/rankUp", "AdminRankUp")); } }

		IApiCallWithProto __adminRankDown;
		IApiCallWithProto _adminRankDown { get { return __adminRankDown ?? (__adminRankDown = CreateGenericCall("/admin/rankDown", "AdminRankDown")); } }

		IApiCallWithProto __adminClearInventory;
		IApiCallWithProto _adminClearInventory { get { return __adminClearInventory ?? (__adminClearInventory = CreateGenericCall("/admin/clearInventory", "AdminClearInventory")); } }

		IApiCallWithProto __adminUpgradeSkill;
		IApiCallWithProto _adminUpgradeSkill { get { return __adminUpgradeSkill ?? (__adminUpgradeSkill = CreateGenericCall("/admin/upgradeSkill", "AdminUpgradeSkill")); } }

		IApiCallWithProto __adminResetSkill;
		IApiCallWithProto _adminResetSkill { get { return __adminResetSkill ?? (__adminResetSkill = CreateGenericCall("/admin/resetSkill", "AdminResetSkill")); } }

		IApiCallWithProto __adminAddGold;
		IApiCallWithProto _adminAddGold { get { return __adminAddGold ?? (__adminAddGold = CreateGenericCall("/admin/addGold", "AdminAddGold")); } }

		IApiCallWithProto __adminUnlockAll;
		IApiCallWithProto _adminUnlockAll { get { return __adminUnlockAll ?? (__adminUnlockAll = CreateGenericCall("/admin/unlockAll", "AdminUnlockAll")); } }

		IApiCallWithProto __adminCollectQuestReward;
		IApiCallWithProto _adminCollectQuestReward { get { return __adminCollectQuestReward ?? (__adminCollectQuestReward = CreateGenericCall("/admin/completeQuest", "AdminCollectQuestReward")); } }
		#endregion
		#endregion

		/// <summary>
		/// Once the token and profile are gone, the next CallAuthStart registers again through
		/// /auth/start.
		/// </summary>
		public void DeleteToken()
		{
			PlayerPrefs.DeleteKey(tokenKey);
			Profile.DeleteProfile();
		}

		public void ShowToken()
		{
			Debug.Log(_token != null ? "Token = " + _token : "No token");
		}

		/// <summary>
		/// Each parsed reply also sets the next request id: a LastRequestId of 41 makes the next
		/// container carry 42. A parse failure is logged and returns null, and the counter stays as
		/// it was.
		/// </summary>
		StateMain ParseStateMain(byte[] data)
		{
			try
			{
				var result = StateMain.Parser.ParseFrom(data);
				_requestId = (uint)(result.LastRequestId + 1);
				return result;
			}
			catch (Exception ex)
			{
				Debug.Log(ex.Message);
			}
			return null;
		}
		
		/// <summary>
		/// Reading this property returns the stored flag and then sets it to true. Only the first
		/// read after a reset gives false. Every read of _startSent changes state, so reading it
		/// an extra time changes what later requests send.
		/// </summary>
		bool _startSent { get { var result = __startSent; __startSent = true; return result; } }
		bool __startSent;

		public void DebugProtobufResponse(IMessage msg)
		{
			Debug.Log(GameCore.ProtoUtil.ToDebugString(msg));
		}

		#region Calls

		/// <summary>
		/// With a stored token, authentication is skipped and main is called with the same
		/// callback. Otherwise the flag is reset so Start_ is sent as true. OnStartResponse then
		/// calls main, whose read of the flag gives false.
		/// </summary>
		public IApiCallProcess CallAuthStart(Action<bool> onAuthStart = null)
		{
			_onAuthStart = onAuthStart;

			if (_token != null) return CallMain(onAuthStart);
			__startSent = false;
			return _authStart.Send(
				this.MakeContainer(new Auth.Types.Start
				{
					DeviceId = SystemInfo.deviceUniqueIdentifier,
					Language = "RU",
					Start_ = !_startSent
				})
			);
		}

		/// <summary>
		/// Start is true only on the first main since a new client or a flag reset. A new client
		/// with a stored token sends true here, and later calls send false.
		/// </summary>
		public IApiCallProcess CallMain(Action<bool> onMain)
		{
			_onMain = onMain;
			return _main.Send(this.MakeContainer(new Main{ Start = !_startSent }));
		}

		public IApiCallProcess CallUserInfo()
		{
			return _userInfo.Send(MakeContainer());
		}

		/// <summary>
		/// The reset makes this login send Start as true. OnLoginResponse stores the returned
		/// token, and OnLoginError either reports false to the callback or falls back to auth
		/// start.
		/// </summary>
		public IApiCallProcess CallAuthLogin(Action<bool> onLogin)
		{
			_onLogin = onLogin;
			__startSent = false;
			return _authLogin.Send(
				this.MakeContainer(new Auth.Types.Login
				{
					DeviceId = SystemInfo.deviceUniqueIdentifier,
					Start = !_startSent,
					GoogleId = googleId ?? string.Empty,
					AppleId = appleId ?? string.Empty
				})
			);
		}

		public IApiCallProcess CallAuthSave()
		{
			return _authSave.Send(
				this.MakeContainer(new Auth.Types.Save
				{
					DeviceId = SystemInfo.deviceUniqueIdentifier,
					GoogleId = googleId ?? string.Empty,
					AppleId = appleId ?? string.Empty
				})
			);
		}

		public IApiCallProcess CallSaveName(string name)
		{
			return _saveName.Send(
				this.MakeContainer(new User.Types.SaveName {Name = name})
			);
		}

		/// <summary>
		/// The hooks are attached through Prepare before sending, so the profile learns whether
		/// transaction transactionId succeeded or failed.
		/// </summary>
		public IApiCallProcess CallMoveItem(uint transactionId, User.Types.MoveItem msg)
		{
			return _moveItem.Prepare(MakeContainer(msg))
				.OnSuccessed(() => Profile.Inst.value.OnSuccessedTransaction(transactionId))
				.OnFailed(() => Profile.Inst.value.OnFailedTransaction(transactionId))
				.Send();
		}

		public IApiCallProcess CallBuyItem(int shopItemId, bool force = false)
		{
			return _buyItem.Send(MakeContainer(new Shop.Types.BuyItem() { Id = shopItemId, Force = force }));
		}

		public IApiCallProcess CallLevelUp(int charId)
		{
			return _levelUp.Send(MakeContainer(new User.Types.Character.Types.LevelUp() { CharId = charId }));	
		}

		public IApiCallProcess CallUpgradeSkill(int charId)
		{
			return _upgradeSkill.Send(MakeContainer(new User.Types.Character.Types.UpgradeSkill() { CharId = charId }));
		}

		public IApiCallProcess CallPaymentProcess(Payment msg)
		{
			return _payment.Send(MakeContainer(msg));
		}
		#region Admin

		public IApiCallProcess CallAdminLevelUp(int charId)
		{
			return _adminLevelUp.Send(MakeContainer(new Admin.Types.LevelUp() { CharId = charId }));
		}

		public IApiCallProcess CallAdminResetLevel(int charId)
		{
			return _adminResetLevel.Send(MakeContainer(new Admin.Types.ResetLevel() { CharId = charId }));
		}

		public IApiCallProcess CallAdminRankUp(int charId)
		{
			return _adminRankUp.Send(MakeContainer(new Admin.Types.RankUp() { CharId = charId }));	
		}

		public IApiCallProcess CallAdminRankDown(int charId)
		{
			return _adminRankDown.Send(MakeContainer(new Admin.Types.RankDown() { CharId = charId }));			
		}

		public IApiCallProcess CallAdminUpgradeSkill(int charId)
		{
			return _adminUpgradeSkill.Send(MakeContainer(new Admin.Types.UpgradeSkill() { CharId = charId }));				
		}

		public IApiCallProcess CallAdminResetSkill(int charId)
		{
			return _adminResetSkill.Send(MakeContainer(new Admin.Types.ResetSkill() { CharId = charId }));							
		}

		public IApiCallProcess CallAdminClearInventory()
		{
			return _adminClearInventory.Send(MakeContainer(new Admin.Types.ClearInventory()));							
		}

		public IApiCallProcess CallAdminAddGold(int amount)
		{
			return _adminAddGold.Send(MakeContainer(new Admin.Types.AddGold() { Gold = amount }));							
		}

		public IApiCallProcess CallAdminUnlockAll()
		{
			return _adminUnlockAll.Send(MakeContainer());
		}

		public IApiCallProcess CallAdminCollectQuestReward(int questId)
		{
			return _adminCollectQuestReward.Send(MakeContainer(new Admin.Types.CompleteQuest() { QuestId = questId }));							
		}
		#endregion
		#endregion

		#region Callbacks

		void OnSaveNameError(int code, string messega)
		{
			UISettings.instance.ErrorAnalysis(code, messega);
		}

		/// <summary>
		/// Acts only on a successful PayResult. The shop UI is told, the product is consumed
		/// through the billing plugin, the reply's user gold is passed to ChangeGold, and the
		/// purchase is tracked and finished.
		/// </summary>
		void OnPaymentProcessed(StateMain state)
		{
			if (state.PayResult != null && state.PayResult.Success)
			{
				var productId = state.PayResult.ProductId;

				UIShop_Gold.PurchaseSuccess(productId);
				UILogList.Log("consumeProduct = " + productId, UILogList.Tag.Purchase, true);
				Prime31.GoogleIAB.consumeProduct(productId);

				Profile.Inst.value.ChangeGold(state.User.Gold);
				PurchaseDataCollector.TrackData(productId);
				PurchaseMonitor.PurchaseFinish(productId);
			}
		}

		void OnCommonResponse(StateMain state)
		{
			DebugProtobufResponse(state);
			Profile.OnSync(state);
		}

		/// <summary>
		/// Runs for every status code, alongside the 200 handler. Only 502 has an action, a quit
		/// dialog from the blocker; all other codes are just logged.
		/// </summary>
		void OnCommonResponseCode(string type, int code)
		{
			Debug.Log(type + " resp code = " + code);
			switch (code)
			{
				case 502:
					UIBlocker.Inst.ShowErrorQuit("ВНИМАНИЕ","Ведутся технические работы, зайдите позже");
					return;
			}
		}

		/// <summary>
		/// The token is stored first so that the main call that follows carries it. The auth start
		/// callback fires once and is cleared, and the profile sync happens in main, not here.
		/// </summary>
		void OnStartResponse(StateMain state)
		{
			DebugProtobufResponse(state);
			_token = state.Token;
			if (_onAuthStart != null) { _onAuthStart(true); _onAuthStart = null; }
			CallMain(null);
		}

		void OnLoginResponse(StateMain state)
		{
			_token = state.Token;
			if (_onLogin != null) { _onLogin(true); _onLogin = null; }
		}

		void OnAuthSave(StateMain state)
		{
			
		}

		/// <summary>
		/// Syncs the profile, then fires and clears the pending callback. Main calls made from
		/// OnStartResponse pass null, so they have none.
		/// </summary>
		void OnMainResponse(StateMain state)
		{
			DebugProtobufResponse(state);
			Profile.OnSync(state);
			if (_onMain != null) { _onMain(true); _onMain = null; }
		}

		/// <summary>
		/// For 400 with a waiting caller, the failure is reported to it. Without one, the token and
		/// profile are dropped and auth starts over through /auth/start. 402 shows a quit dialog.
		/// 600 and 602 show a dialog that opens the store and stays up after pressing. 601 and any
		/// other code do nothing.
		/// </summary>
		void OnMainError(int errorCode, string errorMessage)
		{
			switch (errorCode)
			{
				case 400:
					if (_onMain != null) { _onMain(false); _onMain = null; }
					else { DeleteToken(); CallAuthStart();}
					break;
				case 402:
					UIBlocker.Inst.ShowErrorQuit("ОШИБКА", "Вы были заблокированы за систематическое нарушение правил игры");
					break;
				case 600:
				case 602:
					UIDialogs_Standart.inst.InitDialog("Вышла новая версия игры", "Пожалуйста, перейдите в GooglePlay для обновления", "Обновить", global::Net.NetSystem.GoToMarket);
					UIDialogs_Standart.isDeactivateOnPress = false;
					break;
				case 601:
					break;
			}
		}

		/// <summary>
		/// With no waiting callback, a failed login falls back to a fresh auth start.
		/// </summary>
		void OnLoginError(int errorCode, string errorMessage)
		{
			if (_onLogin != null) { _onLogin(false); _onLogin = null; }
			else CallAuthStart();
		}

		void OnGameStartMatchResponse(StateMain state)
		{
			matchId = state.MatchId;
			Debug.Log(matchId);
		}

		void OnAuthStartAlreadyExists(int errCode, string errMsg)
		{
			switch (errCode)
			{
				// Error 407 means the device is already registered: it logs in by its device id, and
				// once a token is stored, auth start goes on to main.
				case 407:
					// Trace: the login stores the token, and its callback calls CallAuthStart with
					// the original callback. A token now exists, so that goes straight to
					// CallMain, and the first caller gets its answer from main. A failed login
					// reports false, and nothing more is sent.
					CallAuthLogin(ok => { if (ok) CallAuthStart(_onAuthStart); });
					break;
			}
		}

		#endregion	

		/// <summary>
		/// The container takes the current id and the counter moves on, so two sends after a reset
		/// to 42 carry 42 and 43. The token is set only when present, because protobuf string
		/// fields reject null.
		/// </summary>
		RequestContainer MakeContainer<TMessage>(TMessage msg)
			where TMessage : IMessage
		{
			var requestContainer = new RequestContainer{ RequestId = _requestId++, Build = _build, Version = _version, Data = msg.ToByteString() };
			if (_token != null) requestContainer.Token = _token;
			return requestContainer;
		}
			
		RequestContainer MakeContainer()
		{
			var requestContainer = new RequestContainer{ RequestId = _requestId++, Build = _build, Version = _version};
			if (_token != null) requestContainer.Token = _token;
			return requestContainer;
		}

		#endregion

		#region Rest Base
		/// <summary>
		/// Hook for the sequenced calls built above: the blocker is shown when one starts, unless
		/// it is already visible.
		/// </summary>
		protected override void OnSeqProcStart(IApiCallProcess proc, StartProcTypes startProcType)
		{
			if (!_blocker.gameObject.activeSelf) _blocker.Show();
		}

		/// <summary>
		/// The blocker stays up while it is in its failed state, so a later completion does not
		/// hide an error dialog.
		/// </summary>
		protected override void OnSeqProcDone(IApiCallProcess proc)
		{
			if (!_blocker.Failed && _blocker.gameObject.activeSelf)
				_blocker.Hide();
		}

		/// <summary>
		/// Retry deactivates the blocker before restarting, so the restart's start hook shows it
		/// again.
		/// </summary>
		protected override void OnSeqProcError(IApiCallProcess proc, Action restart, Action abort)
		{
			_blocker.ShowError("НЕТ СОЕДИНЕНИЯ", "Не удается подключиться к серверу игры. Проверьте ваше соединение с интернетом и попробуйте снова.", "Повторить", ()=>
			{
				_blocker.gameObject.SetActive(false);
	            restart();
			});
		}
		#endregion
	}

	/// <summary>
	/// Scene host for the client. It holds the serialized RestClient that Inst picks up, and it
	/// pumps the scheduler every frame.
	/// </summary>
	public class RestClientCarrier : MonoBehaviour
	{
		public RestClient RestClient;
		[NonSerialized]
		public RoutineScheduler Scheduler = new RoutineScheduler();

		#region Unity
		void Update() { Scheduler.Update(); }
		[ContextMenu("Delete Token and Profile")] void DeleteToken() { RestClient.DeleteToken(); }
		[ContextMenu("Show Token")] void ShowToken() { RestClient.ShowToken(); }
		#endregion
	}
}
