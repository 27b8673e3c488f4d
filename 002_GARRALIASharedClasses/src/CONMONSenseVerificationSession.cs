/*
 * Holds the data of one verification session as private fields, each exposed through a get/set
 * property that reads or writes it directly with no checks or side effects. Callers create an
 * instance, assign the properties and read them back; nothing else in the class acts on the
 * values.
 */
using System;

namespace GARRALIA.SharedClasses
{
    public class CONMONSenseVerificationSession
    {
        /// <summary>
        /// Set to -1 by the constructor, so it is the only field that does not start at its type's
        /// default value.
        /// </summary>
        private int m_Id;

        private int m_OperatorId;
        
        private int m_SensorId;

        private int m_MultimeterId;

        private int m_MicroEqNo;

        /// <summary>
        /// Both dates stay DateTime.MinValue until assigned, and nothing here requires the start
        /// date to come before the end date.
        /// </summary>
        private DateTime m_MicroCalibStartDate;
        
        private DateTime m_MicroCalibEndDate;

        /// <summary>
        /// These floats start at 0f and are stored exactly as given, so a minimum larger than its
        /// maximum is kept as is.
        /// </summary>
        private float m_HeterodynedResFrequency;
        private float m_MeasSignalInput;
        private float m_MeasSignalMinValue;
        private float m_MeasSignalMaxValue;
        private float m_BackgroundNoise;

        /// <summary>
        /// Only m_Id is initialised here; the other ints stay 0.
        /// </summary>
        public CONMONSenseVerificationSession()
        {
            m_Id = -1;
        }

        public int p_Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public int p_OperatorId
        {
            get { return m_OperatorId; }
            set { m_OperatorId = value; }
        }

        public int p_SensorId
        {
            get { return m_SensorId; }
            set { m_SensorId = value; }
        }

        public int p_MultimeterId
        {
            get { return m_MultimeterId; }
            set { m_MultimeterId = value; }
        }

        public int p_MicroEqNo
        {
            get { return m_MicroEqNo; }
            set { m_MicroEqNo = value; }
        }

        public DateTime p_MicroCalibStartDate
        {
            get { return m_MicroCalibStartDate; }
            set { m_MicroCalibStartDate = value; }
        }

        public DateTime p_MicroCalibEndDate
        {
            get { return m_MicroCalibEndDate; }
            set { m_MicroCalibEndDate = value; }
        }

        public float p_HeterodynedResFrequency
        {
            get { return m_HeterodynedResFrequency; }
            set { m_HeterodynedResFrequency = value; }
        }

        public float p_MeasSignalInput
        {
            get { return m_MeasSignalInput; }
            set { m_MeasSignalInput = value; }
        }

        public float p_MeasSignalMinValue
        {
            get { return m_MeasSignalMinValue; }
            set { m_MeasSignalMinValue = value; }
        }

        public float p_MeasSignalMaxValue
        {
            get { return m_MeasSignalMaxValue; }
            set { m_MeasSignalMaxValue = value; }
        }

        /// <summary>
        /// Like every other setter, this one overwrites its field without validation.
        /// </summary>
        public float p_BackgroundNoise
        {
            get { return m_BackgroundNoise; }
            set { m_BackgroundNoise = value; }
        }

    }
}
