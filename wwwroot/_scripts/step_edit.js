// A step of a folder (step_edit.aspx, in the middle frame of the steps page): saved or set
// deleted (state 1); the answers of the step it follows, the hints of its type, the copy path of
// an automatic copy previewed, and the folder's step tree after a change.
$(document).ready(function () {
    $('#wc_step_steptyp').change(TypeHints);
    $('#wc_step_prestepid').change(PreStepAnswers);
    $('#wc_step_stepoptions').change(CopyPathPreview);
    TypeHints();
    PreStepAnswers();
});

function TypeHints() {
    var typ = $('#wc_step_steptyp').val();
    $('#info_option3').toggle(typ == '3');
    $('#info_option5').toggle(typ == '5');
    if (typ == '5') CopyPathPreview();
}

function PreStepAnswers() {
    var answer = $('#wc_step_prestepanswer');
    $.post('/webservice.aspx', { cmd: 'get_combo_stepanswer', stepid: $('#wc_step_prestepid').val() }, function (r) {
        answer.empty();
        $.each($.extend({ '': '' }, r.data), function (key, text) {
            answer.append($('<option/>').val(key).text(text));
        });
        answer.val(WC.DataRows['step'] ? WC.DataRows['step'].prestepanswer : '');
    }, 'json');
}

function CopyPathPreview() {
    $.post('/webservice.aspx', { cmd: 'get_fnpreview', path: $('#wc_step_stepoptions').val() }, function (r) {
        $('#fnpreview').text(r.data);
    }, 'json');
}

function StepTreePreview() {
    $.post('/webservice.aspx', { cmd: 'get_steppreview', catid: catid }, function (r) {
        $('#steppreview').html(r.data);
    }, 'json');
}

function SaveRecord() {
    WC.SaveRecord('step', StepTreePreview);
}

function DeleteRecord() {
    WC.DeleteRecord({ cmd: 'setstate', table: 'step', state: 1 });
}
