// A folder (kategorien_edit.aspx, in the middle frame of the folders page): saved, deleted, its
// path pattern previewed as a file name; its steps on their own page.
$(document).ready(function () {
    $('#wc_cat_path').change(PathPreview);
    PathPreview();
});

function PathPreview() {
    $.post('/webservice.aspx', { cmd: 'get_fnpreview', path: $('#wc_cat_path').val() }, function (r) {
        $('#fnpreview').text(r.data);
    }, 'json');
}

function SaveRecord() {
    WC.SaveRecord('cat');
}

function DeleteRecord() {
    WC.DeleteRecord({ cmd: 'delete', table: 'cat' });
}

function ShowSteps() {
    top.location.href = 'step.aspx?catid=' + $('#wc_cat').val();
}
