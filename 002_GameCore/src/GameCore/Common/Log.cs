using UnityEngine;

namespace GameCore.Common
{
    /// <summary>
    /// Для вывода того, что в терминале.
    /// Вместо Debug.Log использовать этот класс
    /// </summary>
    public class Log : ScriptableObject
    {
        /// <summary>
        /// Master switch: when false, Write and WriteError print nothing. WriteToScreen has its own
        /// switch.
        /// </summary>
        private static bool is_write = true;

        /// <summary>
        /// Запись в лог
        /// </summary>
        /// <param name="text"></param>
        public static void Write(string text)
        {
			if(!is_write) 
				return;

            Debug.Log(text);
        }

        /// <summary>
        /// Запись в лог
        /// </summary>
        /// <param name="format">Строка с флагами для параметров. Например: "{0} кончил в кота!"</param>
        /// <param name="parameters">список параметров</param>
		public static void Write(string format, params object[] parameters)
		{
			if(!is_write) 
				return;

            Debug.Log(string.Format(format, parameters));
		}

        public static void WriteToScreen(string test)
        {
			if (is_write_to_screen)
                NGUIDebug.Log("LogWrite: " + test);
        }

        public static void WriteToScreen(string format, params object[] parameters)
		{ 
			if (is_write_to_screen)
                NGUIDebug.Log(string.Format(format, parameters));
		}

        /// <summary>
        /// Off by default; screen output appears only after IsWriteToScreen is set to true.
        /// </summary>
        private static bool is_write_to_screen;
        public static bool IsWriteToScreen
        {
            get
            {
                return is_write_to_screen;
            }
            set
            {
                is_write_to_screen = value;
                // Turning screen output off also clears the text already on screen.
                if (!is_write_to_screen)
                    NGUIDebug.Clear();
            }
        }

        /// <summary>
        /// Запись в лог произошедшей ошибки
        /// </summary>
        /// <param name="text">Текст ошибки</param>
        public static void WriteError(string text)
        {
			if(!is_write) 
				return;

			// In the editor, errors go to the console as errors; in a build they are shown on
			// screen through NGUIDebug instead.
			if (Application.isEditor)
            	Debug.LogError(text);
			else 
				NGUIDebug.Log(text);
        }

        /// <summary>
        /// Запись в лог произошедшей ошибки
        /// </summary>
        /// <param name="format">Строка с флагами для параметров. 
        /// Например: "{0} кончил в кота!"</param>
        /// <param name="parameters">список параметров</param>
        public static void WriteError(string format, params object[] parameters)
		{
			if(!is_write) 
				return;

			if (Application.isEditor)
            	Debug.LogError(string.Format(format, parameters));
			else 
				NGUIDebug.Log(string.Format(format, parameters));
		}

        private static string logfile;
    }
}
