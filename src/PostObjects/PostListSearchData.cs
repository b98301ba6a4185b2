/*
 * Pairs a list of PostObjectData results with next and previous strings.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PostObjects
{
    [Serializable]
    public class PostListSearchData
    {  
        public string next { get; set; }
        public string previous { get; set; }
        public List<PostObjectData> results { get; set; }
    }
}
