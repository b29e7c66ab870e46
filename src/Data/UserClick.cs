/*
 * One recorded click: when it happened, what was clicked, and the user's id, name and email.
 */
using System;

namespace jalbeLia.Data
{
    public class UserClick
    {
        public DateTime DateClicked { get; set; }
        public string WhatUserClicked { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
    }
}
