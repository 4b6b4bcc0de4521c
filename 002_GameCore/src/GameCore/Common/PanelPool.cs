using System.Collections.Generic;
using System.Linq;
using GameCore.UI;
using GameCore.UI.Common;
using GameCore.UI.LevelUp;
using GameCore.UI.Rewards;
using UnityEngine;

namespace GameCore.Common {
	/// <summary>
	/// реализует пулинг окон
	/// </summary>
	public class PanelPool : MonoBehaviour {
		/// <summary>
		/// панели, которые не отключаются
		/// при переключении окон
		/// </summary>
		public static System.Type[] not_deactivate = new System.Type[]{
			typeof(AdsController)
		};
		/// <summary>
		/// Пул окон, может возвращать по классу окна - ссылку на сам экземпляр
		/// </summary>
		Dictionary<string, MonoBehaviour> panel_pool = new Dictionary<string,MonoBehaviour>();
		/// <summary>
		/// Both dictionaries are keyed by the panel type's FullName, so each type has only one
		/// instance; registering again replaces it.
		/// </summary>
		Dictionary<string, MonoBehaviour> pop_up_windows = new Dictionary<string, MonoBehaviour>();
		/// <summary>
		/// These two lists only apply to the next Activate(params) call, which clears them at the
		/// end.
		/// </summary>
		List<string> donotdeactivate = new List<string>();
		List<string> donotanimatewindow = new List<string>();

		public T Get<T>() where T : MonoBehaviour, IUIRootNode {
			if(panel_pool != null)
			{
				string t_name = typeof(T).FullName;
				if(panel_pool.ContainsKey(t_name) && panel_pool[t_name] != null)
					return panel_pool[t_name] as T;
			}
			return null;
		}

		public T GetPopup<T>() where T : MonoBehaviour, IUIPopUpWindow {
			if (pop_up_windows != null) {
				string t_name = typeof(T).FullName;
				if (pop_up_windows.ContainsKey(t_name) && pop_up_windows[t_name] != null)
					return pop_up_windows[t_name] as T;
			}
			return null;

		}

		/// <summary>
		/// Получение окна по имени
		/// </summary>
		/// <param name="name">имя окна</param>
		/// <returns></returns>
		public MonoBehaviour GetByName(string name)
		{
			if(panel_pool != null)
			{
				
				if(panel_pool.ContainsKey(name) && panel_pool[name] != null)
					return panel_pool[name];
				Debug.Log("PanelPool.GetByName failed for " + name);
			}
			return null;
		}

		/// <summary>
		/// выключить все панели
		/// </summary>
		public void DeactivateAll()
		{
			// Types in not_deactivate stay active. donotdeactivate is not used here.
			foreach( var gameObject in panel_pool.Values)
			{
				if (IsNotDeactivated(gameObject.GetType()))
	                continue;
				// Checks for a destroyed panel before touching its gameObject.
				if(gameObject != null && gameObject.gameObject != null && gameObject.gameObject.activeSelf)
					gameObject.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Запретить программе выключать панели. используется для тех, что должны быть постоянно активны
		/// </summary>
		/// <param name="panels">Список панелей, к которым применяется. Указываем их типы. Например: typeof(MenuController),...)</param>
		public void DoNotDeactivate(params System.Type[] panels)
		{
			foreach( System.Type t in panels)
			{
				donotdeactivate.Add(t.FullName);
			}
		}

		public void DoNotAnimate(params System.Type[] panels)
		{
			foreach( System.Type t in panels)
			{ 
				donotanimatewindow.Add(t.FullName);
			}
		}

		/// <summary>
		/// Активировать одну или несколько панелей
		/// </summary>
		/// <param name="panels">Панели, к которым применяется. Указываем их типы. Например: typeof(MenuController),...)</param>
		public void Activate(params System.Type[] panels)
		{
			// Turns on the listed panels and turns off every other pooled panel, except the
			// level-up and rewards windows, not_deactivate types and panels marked DoNotDeactivate.
			var panelNames = new List<string>();
			foreach( System.Type t in panels)
			{
				panelNames.Add(t.FullName);
			}
			var levelUpAndRewardsNames = new List<string>();
			// Both singletons must exist before this call, or reading instance.GetType() throws.
			levelUpAndRewardsNames.Add(UILevelUp.instance.GetType().FullName);
			levelUpAndRewardsNames.Add(UIRewards.instance.GetType().FullName);
			MonoBehaviour openLayout = null;
			MonoBehaviour openToLayout = null;
			foreach(string s in panel_pool.Keys)
			{
				if (levelUpAndRewardsNames.Contains(s))
					continue; //Окно левелапа
				// A DoNotDeactivate panel is skipped only when it is not in the list; a listed one
				// is still turned on.
				if(!panelNames.Contains(s) && (donotdeactivate.Contains(s) || IsNotDeactivated(panel_pool[s].GetType())))
					continue;
				// A panel also registered as a pop-up, and not marked DoNotAnimate, is neither
				// shown nor hidden here. openLayout and openToLayout are only recorded and are not
				// used afterwards.
				if (pop_up_windows.ContainsKey(s) && !donotanimatewindow.Contains(s)) {
					if (panel_pool[s].gameObject.activeSelf)
						openLayout = panel_pool[s];
					if (panelNames.Contains(s))
						openToLayout = panel_pool[s];
					continue;
				}
				panel_pool[s].gameObject.SetActiveSafe(panelNames.Contains(s));
			}
			// The exemptions last for this call only, so callers must set them again before each
			// Activate.
			donotdeactivate.Clear();
			donotanimatewindow.Clear();
		}

		/// <summary>
		/// Активировать только одну панель
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public void Activate<T> () where T : MonoBehaviour, IUIRootNode
		{
			
			if(panel_pool != null)
			{
				string t_name = typeof(T).FullName;
				// Only turns a panel on and never hides other panels, unlike Activate(params).
				if(panel_pool.ContainsKey(t_name) && panel_pool[t_name] != null && 
			    !panel_pool[t_name].gameObject.activeSelf) // не трогаем окна, которые не выключены
				{
					panel_pool[t_name].gameObject.SetActive(true);
				}
			}
			else Debug.Log("PanelPool is null");
		}
		
		/// <summary>
		/// Активировать только одну панель
		/// </summary>
		/// <param name="panel">Панель, которую требуется активировать. Указываем её тип. Например: typeof(MenuController),...)</param>
		public void ActivateSingle(System.Type panel)
		{
			
			if(panel_pool != null)
			{
				string t_name = panel.FullName;
				if(panel_pool.ContainsKey(t_name) && panel_pool[t_name] != null && 
			    	!panel_pool[t_name].gameObject.activeSelf) // не трогаем окна, которые не выключены
				{
					panel_pool[t_name].gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// включить конкретную панельку
		/// </summary>
		/// <param name="panelName">если пустое - выключает все</param>
		public void SetActivePopup(string panelName)
		{
			if (pop_up_windows != null)
			{
				// Only null hides every pop-up; an empty string counts as a name and logs an error
				// when it is not found.
				if (panelName == null) {
					foreach (string s in pop_up_windows.Keys.ToList()) {
						pop_up_windows[s].gameObject.SetActiveSafe(false);
					}
				} else if (pop_up_windows.ContainsKey(panelName) && pop_up_windows[panelName] != null) {
					// Hides the other pop-ups first, so exactly one stays visible.
					foreach (string s in pop_up_windows.Keys.ToList()) {
						if (s != panelName) {
							pop_up_windows[s].gameObject.SetActiveSafe(false);
						}
					}
					pop_up_windows[panelName].gameObject.SetActiveSafe(true);
				}
				else
				{
					Debug.LogError("Запрошенный Popup не найден: " + panelName);
				}
			}
		}

		/// <summary>
		/// Handles the back action: hides every open pop-up and returns true if at least one was
		/// open.
		/// </summary>
		public bool BackActionCheckPopup() {
			bool result = false;
			foreach (string s in pop_up_windows.Keys.ToList()) {
				if (pop_up_windows[s].gameObject.activeSelf) {
					pop_up_windows[s].gameObject.SetActiveSafe(false);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Регистрация новой панели
		/// </summary>
		/// <param name="panel">Имя самого объекта. Например: Component.gameObject.name</param>
		public void Register(MonoBehaviour panel)
		{
			if(panel_pool != null)
			{
				string f_name = panel.GetType().FullName;
				panel_pool[f_name] = panel;
			}
		}

		public void RegisterPopUp (MonoBehaviour panel) {
			if (pop_up_windows != null) {
				string f_name = panel.GetType().FullName;
				pop_up_windows[f_name] = panel;
			}
		}

		/// <summary>
		/// Scans only direct children of root. A child holding both interfaces goes into both
		/// dictionaries.
		/// </summary>
		public void RegisterAll(GameObject root)
		{
			for (int loop=0; loop < root.transform.childCount; ++loop)
			{
				GameObject childObj = root.transform.GetChild(loop).gameObject;
				MonoBehaviour root_panel = childObj.GetComponent<IUIRootNode>() as MonoBehaviour;
				MonoBehaviour popup = childObj.GetComponent<IUIPopUpWindow>() as MonoBehaviour;
				if (root_panel != null)
					Register(root_panel);
				if (popup != null)
					RegisterPopUp(popup);
			}			
		}

		public bool IsNotDeactivated(System.Type st) {
			foreach (System.Type notDeactPanel in not_deactivate) {
				if (notDeactPanel == st)
					return true;
			}
			return false;
		}
	}
}
