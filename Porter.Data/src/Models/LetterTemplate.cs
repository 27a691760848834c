/*
 * Stores a named template body with a display name and a date. The Name and DisplayName lengths
 * are capped at 100 and 300 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Models;

public class LetterTemplate : Entity
{
    [Required, MaxLength(100)]
    public string Name { get; set; }

    [Required, MaxLength(300)]
    public string DisplayName { get; set; }
    [Required]
    public DateTime TemplateDate { get; set; }
    [Required]
    public string Template { get; set; }
}
