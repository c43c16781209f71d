/*
 * Models named, timestamped groups of string values, each tagged with a DataType, which Program
 * turns into XML elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relay_Station
{
    public class Param
    {
        #region 屬性

        public DateTime DataTime { get; }
        public string Name { get; }
        private List<DataObject> dataObjectList;
        /// <summary>
        /// ToList returns a new list on each read, so changes to it never reach the Param.
        /// AddDataObject is the only way to add items.
        /// </summary>
        public List<DataObject> DataObjectList => dataObjectList.ToList();

        #endregion

        #region 方法

        public void AddDataObject(DataObject dataObject)
        {
            dataObjectList.Add(dataObject);
        }

        #endregion

        #region 建構式
        
        public Param(string name, DateTime dataTime)
        {
            Name = name;
            DataTime = dataTime;
            dataObjectList = new List<DataObject>();
        }

        #endregion
    }

    /// <summary>
    /// Because this is a struct, items read from DataObjectList are copies. Setting their
    /// properties leaves the stored values unchanged.
    /// </summary>
    public struct DataObject
    {
        public DataObject(string name, DataType dataType,string data)
        {
            Name = name;
            DataType = dataType;
            Data = data;
        }

        public string Name { get; set; }
        public string Data { get; set; }
        public DataType DataType { get; set; }

    }
    
    /// <summary>
    /// Program writes the member name, for example "FLT", as the XML "type" attribute of each
    /// value.
    /// </summary>
    public enum DataType
    {
        BOOL,
        INT,
        UINT,
        FLT,
        STR
    }
}
