using System;

namespace GameCore.Data
{
    /// <summary>
    /// Данный аттрибут устанавливает правила для игровых сущностей, позволяя на основе правил рассылать обновления состояний, 
    /// используя меньше сетевого трафика.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class StateTargetAttribute : Attribute
    {

        /// <summary>
        /// Marks a field with who receives its state updates and how often; fields without it are
        /// not described by these rules.
        /// </summary>
        public StateTargetAttribute(StateTargetTypes targetType, StateUpdateFrequency frequency)
        {
            TargetType = targetType;
            Frequency = frequency;
        }

        /// <summary>
        /// Frequency keeps its HighFrequency default when this constructor is used.
        /// </summary>
        public StateTargetAttribute(StateTargetTypes targetType)
        {
            TargetType = targetType;
        }

        /// <summary>
        /// Не обязательно для использования.
        /// </summary>
        public bool UsedByInput
        {
            get { return usedByInput; }
            set { usedByInput = value; }
        }

        /// <summary>
        /// Не обязательно для использования.
        /// Определяет до какой дистанции применять обновления состояния.
        /// </summary>
        public StateDeliveryDistances Range
        {
            // Left unset, this holds the enum's zero value.
            get { return range; }
            set { range = value; }
        }


        /// <summary>
        /// Не обязательно для использования.
        /// </summary>
        public bool UseHistory
        {
            get { return useHistory; }
            set { useHistory = value; }
        }


        /// <summary>
        /// Для кого данное обновление? 
        /// </summary>
        public readonly StateTargetTypes TargetType = StateTargetTypes.All;
        /// <summary>
        /// С какой частотой? 
        /// </summary>
        public readonly StateUpdateFrequency Frequency = StateUpdateFrequency.HighFrequency;

        /// <summary>
        /// Backing fields let these stay optional named arguments in attribute usage.
        /// </summary>
        private StateDeliveryDistances range;
        private bool useHistory;
        private bool usedByInput;
    }
}
